// Stand-in for the Morpho MACI SDK (Morpho.MorphoAccess.Maci): user records and the terminal's user database.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morpho.MorphoAccess.Maci
{
    public interface IRecord
    {
        string GetRecordId();
    }

    public class Record : IRecord, IDisposable
    {
        private readonly string identifier;
        private Dictionary<string, string> publicFields = new Dictionary<string, string>();
        private string faceTemplate;

        public Record(string identifier)
        {
            this.identifier = identifier;
        }

        public string GetRecordId()
        {
            return identifier;
        }

        public string GetPublicField(string name)
        {
            string value;
            return publicFields.TryGetValue(name, out value) ? value : null;
        }

        public void SetPublicField(string name, string value)
        {
            publicFields[name] = value;
        }

        /// <summary>The record's face template, or null when none is enrolled.</summary>
        public string GetFaceTemplate()
        {
            return faceTemplate;
        }

        public void SetFaceTemplate(string template)
        {
            faceTemplate = template;
        }

        /// <summary>
        /// Nothing is held outside managed memory: the record stays usable.
        /// </summary>
        public void Dispose()
        {
        }

        internal Record CopyTo(Record target)
        {
            target.publicFields = new Dictionary<string, string>(publicFields);
            target.faceTemplate = faceTemplate;
            return target;
        }
    }

    public interface IRecordSetIterator
    {
        bool HasNext();
        IRecord Next();
    }

    public interface IRecordSet
    {
        void Add(Record record);
        void Remove(string identifier);
        bool Contains(string identifier);
        Record GetRecord(string identifier);
        uint Count();
        IRecordSetIterator Iterator();
    }

    public class RecordSet : IRecordSet
    {
        internal readonly List<Record> Records = new List<Record>();

        public void Add(Record record)
        {
            if (Contains(record.GetRecordId()))
            {
                throw new MaciArgumentException("The record set already holds the identifier " + record.GetRecordId());
            }
            Records.Add(record);
        }

        public void Remove(string identifier)
        {
            Records.Remove(GetRecord(identifier));
        }

        public bool Contains(string identifier)
        {
            return Records.Any(x => x.GetRecordId() == identifier);
        }

        public Record GetRecord(string identifier)
        {
            Record record = Records.Find(x => x.GetRecordId() == identifier);
            if (record == null)
            {
                throw new MaciArgumentException("The record set does not hold the identifier " + identifier);
            }
            return record;
        }

        public uint Count()
        {
            return (uint)Records.Count;
        }

        public IRecordSetIterator Iterator()
        {
            return new RecordSetIterator(Records.ToList());
        }

        private class RecordSetIterator : IRecordSetIterator
        {
            private readonly List<Record> records;
            private int position;

            public RecordSetIterator(List<Record> records)
            {
                this.records = records;
            }

            public bool HasNext()
            {
                return position < records.Count;
            }

            public IRecord Next()
            {
                return records[position++];
            }
        }
    }

    public interface IDatabaseProxy
    {
        RecordSet RetrieveAllPublicFields(int firstIndex);
        IStatusSet RetrieveUsers(RecordSet records);
        void UpdateTerminal(RecordSet records);
    }

    internal class DatabaseProxy : IDatabaseProxy
    {
        private readonly SimulatedTerminal terminal;

        public DatabaseProxy(SimulatedTerminal terminal)
        {
            this.terminal = terminal;
        }

        /// <summary>
        /// The stored records from the given index on, with their public fields.
        /// </summary>
        public RecordSet RetrieveAllPublicFields(int firstIndex)
        {
            RecordSet result = new RecordSet();
            foreach (Record user in terminal.Users.Skip(firstIndex))
            {
                Record record = user.CopyTo(new Record(user.GetRecordId()));
                record.SetFaceTemplate(null);
                result.Add(record);
            }
            return result;
        }

        /// <summary>
        /// Fills the given records in place from the terminal's database.
        /// </summary>
        public IStatusSet RetrieveUsers(RecordSet records)
        {
            StatusSet status = new StatusSet();
            foreach (Record record in records.Records)
            {
                Record user = terminal.User(record.GetRecordId());
                if (user == null)
                {
                    status.Warnings.Add(new Status(record.GetRecordId(), StatusValue.IDENTIFIER_NOT_EXISTS));
                }
                else
                {
                    user.CopyTo(record);
                }
            }
            return status;
        }

        /// <summary>
        /// The terminal then holds exactly the given records.
        /// </summary>
        public void UpdateTerminal(RecordSet records)
        {
            terminal.Users = records.Records.Select(x => x.CopyTo(new Record(x.GetRecordId()))).ToList();
        }
    }
}
