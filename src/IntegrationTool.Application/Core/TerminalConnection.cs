/*
 * Holds one terminal object and manages its connection. ConnectToTerminal opens a TCP connection
 * with the biometric protocol, and on success publishes the terminal and a connected flag through
 * Constants. Each kind of failure is logged and yields null. ResetConnection disposes the terminal
 * and clears those shared values only when they still refer to it. It then replaces it with a
 * fresh Terminal, so the same object can connect again.
 */
using Domain;
using Domain.DTOs;
using Domain.Interfaces;
using Morpho.MorphoAccess.Maci;
using System;

namespace Application
{
    public class TerminalConnection : ITerminalConnection
    {
        private Terminal m_maciTerminal;
        public TerminalConnection(Terminal terminal)
        {
            m_maciTerminal = terminal;
        }

        public TerminalConnection()
        {
            m_maciTerminal = new Terminal();
        }
        public Terminal ConnectToTerminal(ConnectionDTO connectionDetails)
        {
            ConnectionParameters connectionParameters;
            ApplicationProtocol applicationProtocol = ApplicationProtocol.BIOMETRIC_PROTOCOL;
            // Runs outside the try, so a port that cannot convert to 0–65535 throws to the caller
            // instead of returning null.
            ushort port = Convert.ToUInt16(connectionDetails.NetworkPort);

            connectionParameters = new TcpConnectionParameters(connectionDetails.NetworkAddress, port);
            try
            {
                m_maciTerminal.Connect(connectionParameters, applicationProtocol);
                // The 5000 ms timeout is set only after Connect succeeds.
                m_maciTerminal.SetTimeoutInMs(5000);
            }
            catch (LicenceException LEe)
            {
                Constants.log.Error("A MACI license is needed to use this application->" + LEe.Message);
                return null;
            }
            catch (ConnectionFailedException CFEx)
            {
                Constants.log.Fatal("Failed to connect to terminal->" + CFEx.Message);
                return null;
            }
            catch (MaciException MEx)
            {
                Constants.log.Error("ConnectToTerminal() -> A MACI error occured whilst trying to connect->" + MEx.Message);
                return null;
            }
            catch (Exception ex)
            {
                Constants.log.Error("ConnectToTerminal() -> An error occured while trying to connect to terminal->" + ex.Message);
                return null;
            }
            // Reached only when no handler above returned, so the shared state is set only for a
            // live connection.
            Constants.TERMINAL_CONNECTED = true;
            Constants.TerminalConnection = this.m_maciTerminal;
            Constants.log.Info("Successfully connected to terminal");
            return m_maciTerminal;
        }

        public void ResetConnection()
        {
            if(m_maciTerminal != null)
            {
                m_maciTerminal.Dispose();
            }
            // Clears the globals only if they point at this instance, so resetting one
            // TerminalConnection does not drop a connection published by another.
            if (Constants.TerminalConnection == m_maciTerminal)
            {
                Constants.TERMINAL_CONNECTED = false;
                Constants.TerminalConnection = null;
                Constants.ConfigProxy = null;
            }
            // A new Terminal is created even if disposal happened, so later ConnectToTerminal
            // calls have an object to use.
            m_maciTerminal = new Terminal();
        }
        public Terminal GetTerminalConnection()
        {
            return m_maciTerminal;
        }

        public ILogProxy CreateLogProxy(Terminal terminal)
        {
            return terminal.CreateLogProxy();
        }
        public IConfigProxy CreateConfigProxy(Terminal terminal)
        {
            return terminal.CreateConfigProxy();
        }
    }
}
