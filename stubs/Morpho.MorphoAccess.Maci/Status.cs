// Stand-in for the Morpho MACI SDK (Morpho.MorphoAccess.Maci): the statuses that the terminal's answers carry.
using System.Collections.Generic;

namespace Morpho.MorphoAccess.Maci
{
    public enum StatusValue
    {
        SUCCESS = 0,
        MORPHO_OK = SUCCESS,
        WARNING,
        ERROR,
        IDENTIFIER_NOT_EXISTS,
        SAME_IDENTIFIER,
        WARNING_NOT_ALL_BASES_USED,
        UNKNOWN_PARAMETER
    }

    public interface IStatus
    {
        string GetIdentifier();
        StatusValue GetValue();
    }

    public interface IStatusError : IStatus
    {
    }

    public interface IStatusSetIterator
    {
        bool HasNext();
        IStatusError Next();
    }

    public interface IStatusSet
    {
        StatusValue GetGlobalStatus();
        IStatusSetIterator ErrorsIterator();
        IStatusSetIterator WarningsIterator();
    }

    internal class Status : IStatusError
    {
        private readonly string identifier;
        private readonly StatusValue value;

        public Status(string identifier, StatusValue value)
        {
            this.identifier = identifier;
            this.value = value;
        }

        public string GetIdentifier()
        {
            return identifier;
        }

        public StatusValue GetValue()
        {
            return value;
        }
    }

    internal class StatusSet : IStatusSet
    {
        public readonly List<Status> Errors = new List<Status>();
        public readonly List<Status> Warnings = new List<Status>();

        public StatusValue GetGlobalStatus()
        {
            if (Errors.Count > 0)
            {
                return StatusValue.ERROR;
            }
            return Warnings.Count > 0 ? StatusValue.WARNING : StatusValue.SUCCESS;
        }

        public IStatusSetIterator ErrorsIterator()
        {
            return new StatusSetIterator(Errors);
        }

        public IStatusSetIterator WarningsIterator()
        {
            return new StatusSetIterator(Warnings);
        }

        private class StatusSetIterator : IStatusSetIterator
        {
            private readonly List<Status> statuses;
            private int position;

            public StatusSetIterator(List<Status> statuses)
            {
                this.statuses = statuses;
            }

            public bool HasNext()
            {
                return position < statuses.Count;
            }

            public IStatusError Next()
            {
                return statuses[position++];
            }
        }
    }
}
