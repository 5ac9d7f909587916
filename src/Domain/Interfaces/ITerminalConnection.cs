/*
 * Holds a terminal connection: connect by address and port, get or reset the current connection,
 * and create log and config proxies for a terminal.
 */
using Domain.DTOs;
using Morpho.MorphoAccess.Maci;

namespace Domain.Interfaces
{
    public interface ITerminalConnection
    {
        Terminal ConnectToTerminal(ConnectionDTO connectionDetails);
        void ResetConnection();
        Terminal GetTerminalConnection();
        ILogProxy CreateLogProxy(Terminal terminal);
        IConfigProxy CreateConfigProxy(Terminal terminal);
    }
}
