/*
 * Reads and writes terminal configuration entries through a configuration proxy from the terminal
 * SDK. The constructor either reuses Constants.TerminalConnection or connects with
 * Constants.DEFAULT_CONNECTION_PARAMS, depending on Constants.TERMINAL_CONNECTED. It then obtains
 * the proxy, which is cached in Constants.ConfigProxy and shared by later instances. The read
 * methods return null when there is no proxy or the terminal reports a non-OK global status, and
 * they log each error in the status set; the write method returns false instead. Connection and
 * proxy failures are logged rather than thrown, so a constructed instance may end up without a
 * working proxy.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Domain;
using Domain.DTOs;
using Domain.Interfaces;
using Morpho.MorphoAccess.Maci;
using Maci = Morpho.MorphoAccess.Maci;

namespace Application
{
    public class ConfigurationManager : IConfigurationManager
    {
        /// <summary>
        /// Injected once in the constructor and used both to connect and to create the proxy.
        /// </summary>
        private ITerminalConnection terminalConnection;
        /// <summary>
        /// The Maci terminal connection.
        /// </summary>
        public Terminal terminal = new Terminal();

        /// <summary>
        /// Constructor.
        /// If no terminal connection is established yet, it connects to the terminal with the default connection parameters.
        /// </summary>
        public ConfigurationManager(ITerminalConnection terminalConnectionContext)
        {
            terminalConnection = terminalConnectionContext;
            // When the shared flag says a connection exists, the stored terminal is reused instead
            // of connecting again. This constructor does not set that flag itself.
            if (!Constants.TERMINAL_CONNECTED)
            {
                // If ConnectToTerminal throws, the field keeps the unconnected Terminal from its
                // initializer. CreateConfigProxy is still attempted on it afterwards.
                try
                {
                    //Establish the maci connection
                    terminal = terminalConnection.ConnectToTerminal(Constants.DEFAULT_CONNECTION_PARAMS);
                    Constants.log.Info("Connected to terminal from config manager");
                }
                catch (Exception e)
                {
                    Constants.log.Error("Terminal connection failed->" + e.Message);
                }
            }
            else
            {
                terminal = Constants.TerminalConnection;
            }
            //Create config proxy
            CreateConfigProxy();
        }

        /// <summary>
        /// This is the proxy every read and write goes through, and it is null when creation
        /// failed. The two read methods check for null; UpdateConfiguration relies on its general
        /// catch, which logs and returns false.
        /// </summary>
        private IConfigProxy m_maciConfigProxy;

        /// <summary>
        /// Creates a new configuration proxy.
        /// </summary>
        public void CreateConfigProxy()
        {
            try
            {
                // Only the first successful creation is stored in Constants.ConfigProxy, and later
                // instances reuse that shared proxy even if their own terminal differs. If
                // creation throws, the static stays null and the next instance tries again.
                if (Constants.ConfigProxy == null)
                {
                    m_maciConfigProxy = terminalConnection.CreateConfigProxy(terminal);
                    Constants.ConfigProxy = m_maciConfigProxy;
                }
                else
                {
                    m_maciConfigProxy = Constants.ConfigProxy;
                }
            }
            catch (MaciException e)
            {
                Constants.log.Error("CreateConfigProxy() -> A MACI error occurred while creating the configuration proxy->" + e.Message);
            }
            catch (Exception e)
            {
                Constants.log.Error("CreateConfigProxy() -> An error occurred while creating the configuration proxy->" + e.Message);
            }
        }

        /// <summary>
        /// Retrives all configurations.
        /// </summary>
        /// <returns>Dictionary of saved configurations, or null if they could not be read.</returns>
        public Dictionary<string, string> GetAllConfiguration()
        {
            Dictionary<string, string> dicConfigurations = new Dictionary<string, string>();
            Parameter[] outputParameters = null;
            if (m_maciConfigProxy == null)
            {
                return null;
            }
            // All entries come back through the out array, which is read only when the global
            // status is OK.
            IStatusSet statusSet = m_maciConfigProxy.RetrieveAllRegistryKeys(out outputParameters);
            if (statusSet.GetGlobalStatus() != StatusValue.MORPHO_OK)
            {
                IStatusSetIterator errorIterator = statusSet.ErrorsIterator();
                while (errorIterator.HasNext())
                {
                    IStatusError error = errorIterator.Next();
                    Constants.log.Error("GetAllConfiguration() -> " + error.GetIdentifier() + " = " + error.GetValue());
                }
                // A non-OK global status makes the whole result null; no partial dictionary is
                // returned.
                dicConfigurations = null;
            }
            else
            {
                foreach (IParameter configuration in outputParameters)
                {
                    // Dictionary.Add throws if two parameters share a key. Nothing in this method
                    // catches that, so the exception reaches the caller.
                    dicConfigurations.Add(configuration.GetKey(), configuration.GetValue());
                }
            }
            return dicConfigurations;
        }

        /// <summary>
        /// Retrieves the specified configurations from the configuration settings.
        /// </summary>
        /// <param name="config">The list of configurations to retrieve.</param>
        /// <returns>List of configurations, or null if they could not be read.</returns>
        public Dictionary<string, string> GetConfiguration(List<string> config)
        {
            Dictionary<string, string> dicConfiguration = new Dictionary<string, string>();
            if (m_maciConfigProxy == null)
            {
                return null;
            }
            // Each requested key is added without a value, and after RetrieveParameterSet the
            // values are read back from this same set. A null list throws in the loop below, after
            // the proxy check, and is not caught.
            ParameterSet parameters = new ParameterSet();
            foreach (string configKeys in config)
            {
                parameters.Add(new Parameter(configKeys));
            }
            IStatusSet status = m_maciConfigProxy.RetrieveParameterSet(parameters);
            if (status.GetGlobalStatus() != StatusValue.MORPHO_OK)
            {
                IStatusSetIterator errorIterator = status.ErrorsIterator();
                while (errorIterator.HasNext())
                {
                    IStatusError error = errorIterator.Next();
                    Constants.log.Error("GetConfiguration() -> " + error.GetIdentifier() + " = " + error.GetValue());
                }
                dicConfiguration = null;
            }
            else
            {
                IParameterSetIterator configurationIterator = parameters.Iterator();
                while (configurationIterator.HasNext())
                {
                    IParameter configuration = configurationIterator.Next();
                    dicConfiguration.Add(configuration.GetKey(), configuration.GetValue());
                }
            }
            return dicConfiguration;
        }

        /// <summary>
        /// Updates the configuration settings.
        /// </summary>
        /// <param name="values">The list of configurations to update.</param>
        /// <returns>Returns true if the update was successful, false otherwse.</returns>
        public bool UpdateConfiguration(List<ConfigurationValuesDTO> values)
        {
            // Stays false unless the terminal answers with an OK global status, so every failure
            // path, including exceptions, returns false.
            bool isUpdated = false;
            ParameterSet parameters = new ParameterSet();
            foreach (ConfigurationValuesDTO configuration in values)
            {
                parameters.Add(new Parameter(configuration.ConfigParameter, configuration.Value));
            }
            try
            {
                // The whole set goes out in one call, and success is judged only on the global
                // status, not per parameter.
                IStatusSet status = m_maciConfigProxy.SendParameterSet(parameters);
                if (status.GetGlobalStatus() != StatusValue.MORPHO_OK)
                {
                    // Errors are iterated but not logged, so a rejected update only shows up as
                    // the false return.
                    IStatusSetIterator errorIterator = status.ErrorsIterator();
                    while (errorIterator.HasNext())
                    {
                        IStatusError error = errorIterator.Next();
                    }
                }
                else
                {
                    isUpdated = true;
                }
            }
            catch (CommunicationTimeoutException e)
            {
                Constants.log.Error("UpdateConfiguration() -> The terminal did not answer in time->" + e.Message);
            }
            catch (MaciException e)
            {
                Constants.log.Error("UpdateConfiguration() -> A MACI error occurred while sending the configuration->" + e.Message);
            }
            catch (Exception e)
            {
                Constants.log.Error("UpdateConfiguration() -> An error occurred while sending the configuration->" + e.Message);
            }
            return isUpdated;
        }
    }
}
