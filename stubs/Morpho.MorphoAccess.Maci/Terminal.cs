// Stand-in for the Morpho MACI SDK (Morpho.MorphoAccess.Maci): the terminal connection.
// The VisionPass terminals it reaches are SimulatedTerminal objects switched on in this process.
using System;

namespace Morpho.MorphoAccess.Maci
{
    public enum ApplicationProtocol
    {
        BIOMETRIC_PROTOCOL
    }

    public abstract class ConnectionParameters
    {
    }

    public class TcpConnectionParameters : ConnectionParameters
    {
        public TcpConnectionParameters(string address, ushort port)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; }
        public ushort Port { get; }
    }

    public class Terminal : IDisposable
    {
        private SimulatedTerminal connected;

        /// <summary>
        /// Connects to the terminal switched on at the given address and port.
        /// </summary>
        public void Connect(ConnectionParameters connectionParameters, ApplicationProtocol applicationProtocol)
        {
            connected = null;
            TcpConnectionParameters tcp = connectionParameters as TcpConnectionParameters;
            if (tcp == null)
            {
                throw new MaciArgumentException("Only TCP connections are supported");
            }
            connected = SimulatedTerminal.Find(tcp.Address, tcp.Port);
            if (connected == null)
            {
                throw new ConnectionFailedException("No terminal answers at " + tcp.Address + ":" + tcp.Port);
            }
        }

        /// <summary>
        /// The terminal lives in this process: there is nothing to wait for.
        /// </summary>
        public void SetTimeoutInMs(int timeoutInMs)
        {
        }

        public IDatabaseProxy CreateDatabaseProxy(int databaseId)
        {
            if (databaseId != 0)
            {
                throw new DatabaseException("Database " + databaseId + " has not been created");
            }
            return new DatabaseProxy(Connected());
        }

        public IConfigProxy CreateConfigProxy()
        {
            return new ConfigProxy(Connected());
        }

        public ILogProxy CreateLogProxy()
        {
            return new LogProxy(Connected());
        }

        public void Dispose()
        {
            connected = null;
        }

        private SimulatedTerminal Connected()
        {
            if (connected == null)
            {
                throw new MaciException("The terminal is not connected");
            }
            return connected;
        }
    }

    public class MaciException : Exception
    {
        public MaciException(string message) : base(message) { }
    }

    public class LicenceException : MaciException
    {
        public LicenceException(string message) : base(message) { }
    }

    public class ConnectionFailedException : MaciException
    {
        public ConnectionFailedException(string message) : base(message) { }
    }

    public class CommunicationTimeoutException : MaciException
    {
        public CommunicationTimeoutException(string message) : base(message) { }
    }

    public class MaciArgumentException : MaciException
    {
        public MaciArgumentException(string message) : base(message) { }
    }

    public class MaciOutOfMemoryException : MaciException
    {
        public MaciOutOfMemoryException(string message) : base(message) { }
    }

    public class DatabaseException : MaciException
    {
        public DatabaseException(string message) : base(message) { }
    }
}
