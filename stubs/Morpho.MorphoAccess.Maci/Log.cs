// Stand-in for the Morpho MACI SDK (Morpho.MorphoAccess.Maci): the terminal's log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morpho.MorphoAccess.Maci
{
    public enum EntryType
    {
        EVENT_ENTRY,
        ERASE_ENTRY
    }

    public interface ILogEntry : IDisposable
    {
        EntryType GetLogEntryType();
        string GetFieldValue(string field);
    }

    public interface ILogIterator : IDisposable
    {
        bool HasNext();
        ILogEntry Next();
    }

    public interface ILogInterpreter : IDisposable
    {
        ILogIterator Iterator();
    }

    public interface ICriteria : IDisposable
    {
    }

    /// <summary>
    /// Criteria that select every entry of the log.
    /// </summary>
    public class Criteria : ICriteria
    {
        public void Dispose()
        {
        }
    }

    public interface ILogProxy
    {
        string[] GetAvailableLogFields();
        ILogInterpreter RetrieveLogs(Criteria criteria, string[] fields);
        void EraseLog();
    }

    internal class LogEntry : ILogEntry
    {
        private readonly EntryType type;
        private readonly Dictionary<string, string> fields;

        public LogEntry(EntryType type, Dictionary<string, string> fields)
        {
            this.type = type;
            this.fields = fields;
        }

        public EntryType GetLogEntryType()
        {
            return type;
        }

        public string GetFieldValue(string field)
        {
            string value;
            return fields.TryGetValue(field, out value) ? value : null;
        }

        public void Dispose()
        {
        }
    }

    internal class LogInterpreter : ILogInterpreter, ILogIterator
    {
        private readonly List<LogEntry> entries;
        private int position;

        public LogInterpreter(List<LogEntry> entries)
        {
            this.entries = entries;
        }

        public ILogIterator Iterator()
        {
            return this;
        }

        public bool HasNext()
        {
            return position < entries.Count;
        }

        public ILogEntry Next()
        {
            return entries[position++];
        }

        public void Dispose()
        {
        }
    }

    internal class LogProxy : ILogProxy
    {
        private static readonly string[] logFields = { "date", "action", "status", "user_id" };
        private readonly SimulatedTerminal terminal;

        public LogProxy(SimulatedTerminal terminal)
        {
            this.terminal = terminal;
        }

        public string[] GetAvailableLogFields()
        {
            return logFields.ToArray();
        }

        /// <summary>
        /// The entries the criteria select, with the wanted fields only.
        /// </summary>
        public ILogInterpreter RetrieveLogs(Criteria criteria, string[] fields)
        {
            return new LogInterpreter(terminal.Log.Select(x => new LogEntry(x.GetLogEntryType(), fields.ToDictionary(f => f, f => x.GetFieldValue(f)))).ToList());
        }

        /// <summary>
        /// Empties the log, which then holds the erase entry alone.
        /// </summary>
        public void EraseLog()
        {
            terminal.Log.Clear();
            terminal.Log.Add(new LogEntry(EntryType.ERASE_ENTRY, new Dictionary<string, string> { { "date", DateTime.Now.ToString("yyyyMMddTHHmmss") } }));
        }
    }
}
