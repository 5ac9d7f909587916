// Stand-in for the Morpho MACI SDK (Morpho.MorphoAccess.Maci): the terminal's configuration registry and clock.
using System.Collections.Generic;
using System.Linq;

namespace Morpho.MorphoAccess.Maci
{
    public interface IParameter
    {
        string GetKey();
        string GetValue();
    }

    public class Parameter : IParameter
    {
        private readonly string key;
        internal string Value;

        public Parameter(string key)
        {
            this.key = key;
        }

        public Parameter(string key, string value)
        {
            this.key = key;
            Value = value;
        }

        public string GetKey()
        {
            return key;
        }

        public string GetValue()
        {
            return Value;
        }
    }

    public interface IParameterSetIterator
    {
        bool HasNext();
        IParameter Next();
    }

    public class ParameterSet
    {
        internal readonly List<Parameter> Parameters = new List<Parameter>();

        public void Add(Parameter parameter)
        {
            Parameters.Add(parameter);
        }

        public IParameterSetIterator Iterator()
        {
            return new ParameterSetIterator(Parameters.ToList());
        }

        private class ParameterSetIterator : IParameterSetIterator
        {
            private readonly List<Parameter> parameters;
            private int position;

            public ParameterSetIterator(List<Parameter> parameters)
            {
                this.parameters = parameters;
            }

            public bool HasNext()
            {
                return position < parameters.Count;
            }

            public IParameter Next()
            {
                return parameters[position++];
            }
        }
    }

    public enum TimeHourDisplayFormat
    {
        UTCOFFSET
    }

    public interface IDateTimeSettings
    {
        void SetDateTime(string dateTime);
        void SetHourDisplayFormat(TimeHourDisplayFormat format);
    }

    public class DateTimeSettings : IDateTimeSettings
    {
        internal string DateTime;
        internal TimeHourDisplayFormat Format;

        public void SetDateTime(string dateTime)
        {
            DateTime = dateTime;
        }

        public void SetHourDisplayFormat(TimeHourDisplayFormat format)
        {
            Format = format;
        }
    }

    public interface IConfigProxy
    {
        IStatusSet RetrieveAllRegistryKeys(out Parameter[] parameters);
        IStatusSet RetrieveParameterSet(ParameterSet parameters);
        IStatusSet SendParameterSet(ParameterSet parameters);
        void UpdateLocalDateTimeSettings(DateTimeSettings settings);
    }

    internal class ConfigProxy : IConfigProxy
    {
        private readonly SimulatedTerminal terminal;

        public ConfigProxy(SimulatedTerminal terminal)
        {
            this.terminal = terminal;
        }

        public IStatusSet RetrieveAllRegistryKeys(out Parameter[] parameters)
        {
            parameters = terminal.Registry.Select(x => new Parameter(x.Key, x.Value)).ToArray();
            return new StatusSet();
        }

        /// <summary>
        /// Fills the values of the given keys in place.
        /// </summary>
        public IStatusSet RetrieveParameterSet(ParameterSet parameters)
        {
            StatusSet status = UnknownKeys(parameters);
            foreach (Parameter parameter in parameters.Parameters)
            {
                terminal.Registry.TryGetValue(parameter.GetKey(), out parameter.Value);
            }
            return status;
        }

        /// <summary>
        /// Writes the given values; nothing is written when a key is unknown.
        /// </summary>
        public IStatusSet SendParameterSet(ParameterSet parameters)
        {
            StatusSet status = UnknownKeys(parameters);
            if (status.Errors.Count == 0)
            {
                foreach (Parameter parameter in parameters.Parameters)
                {
                    terminal.Registry[parameter.GetKey()] = parameter.GetValue();
                }
            }
            return status;
        }

        public void UpdateLocalDateTimeSettings(DateTimeSettings settings)
        {
            terminal.Clock = settings.DateTime;
            terminal.ClockFormat = settings.Format;
        }

        private StatusSet UnknownKeys(ParameterSet parameters)
        {
            StatusSet status = new StatusSet();
            foreach (Parameter parameter in parameters.Parameters.Where(x => !terminal.Registry.ContainsKey(x.GetKey())))
            {
                status.Errors.Add(new Status(parameter.GetKey(), StatusValue.UNKNOWN_PARAMETER));
            }
            return status;
        }
    }
}
