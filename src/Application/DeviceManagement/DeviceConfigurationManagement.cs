/*
 * Sends configuration values and the current date and time to a terminal chosen by the connection
 * parameters of each call. Each public operation first calls EstablishConnection, which connects
 * through the injected ITerminalConnection and creates a configuration proxy from the returned
 * Terminal. Both are stored in fields that the operation then uses. Nothing here touches the
 * shared proxy in Constants, so each call connects again for itself. Every method reports failure
 * as null or false rather than throwing.
 */
using System;
using System.Collections.Generic;
using Domain;
using Domain.DTOs;
using Domain.Interfaces;
using Morpho.MorphoAccess.Maci;

namespace Application
{
    public class DeviceConfigurationManagement : IDeviceConfigurationManager
    {
        /// <summary>
        /// Holds the last terminal returned by EstablishConnection and is overwritten on every
        /// call, with null too.
        /// </summary>
        public Terminal connectionDetails;
        private IConfigProxy maciConfigProxy;
        private ITerminalConnection terminalConnection;
        /// <summary>
        /// Custom format string: 8 date digits, a literal T, then 6 time digits, 15 characters in
        /// all.
        /// </summary>
        private readonly string ISO8601_DATETIME = "yyyyMMddTHHmmss";

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceConfigurationManagement(ITerminalConnection terminalConnectionContext)
        {
            terminalConnection = terminalConnectionContext;
        }

        /// <summary>
        /// Creates the configuration proxy using the given connection parameters.
        /// </summary>
        /// <param name="connectionDetails">Connection parameters.</param>
        /// <returns>The configuration proxy, or null if it could not be created.</returns>
        public IConfigProxy CreateConfigProxy(Terminal connectionDetails)
        {
            try
            {
                // The parameter hides the field of the same name, so the terminal passed in is
                // used, and any exception becomes a null return.
                return connectionDetails.CreateConfigProxy();
            }
            catch (MaciException e)
            {
            }
            catch (Exception e)
            {
            }
            return null;
        }
        /// <summary>
        /// Establishes connection with device.
        /// </summary>
        /// <param name="connectionParams">Connection parameters.</param>
        /// <returns>True if successful.</returns>
        public bool EstablishConnection(ConnectionDTO connectionParams)
        {
            try
            {
                connectionDetails = terminalConnection.ConnectToTerminal(connectionParams);
                // A null terminal skips proxy creation and falls through to false. A non-null
                // terminal counts as connected only if a proxy is also created.
                if (connectionDetails != null)
                {
                    maciConfigProxy = CreateConfigProxy(connectionDetails);
                    return maciConfigProxy != null;
                }
            }
            catch (CommunicationTimeoutException e)
            {
            }
            catch (MaciException e)
            {
            }
            catch (Exception e)
            {
            }
            return false;
        }

        /// <summary>
        /// Changes the configuration values using the specified connection parameters.
        /// </summary>
        /// <param name="connectionParams">Connection parameters.</param>
        /// <param name="configValues">Configuration parameters and there values.</param>
        /// <returns>True if successful. False otherwise.</returns>
        public bool UpdateConfigurationValues(ConnectionDTO connectionParams, List<ConfigurationValuesDTO> configValues)
        {
            try
            {
                // Connects and creates a new proxy on every call, so the values always go to the
                // terminal named in connectionParams, never to one from an earlier call.
                if (!EstablishConnection(connectionParams))
                {
                    return false;
                }
                ParameterSet parameters = new ParameterSet();
                foreach (ConfigurationValuesDTO config in configValues)
                {
                    parameters.Add(new Parameter(config.ConfigParameter, config.Value));
                }
                IStatusSet status = maciConfigProxy.SendParameterSet(parameters);
                if (status.GetGlobalStatus() != StatusValue.MORPHO_OK)
                {
                    // Errors are iterated without logging; any non-OK global status returns false.
                    IStatusSetIterator errorIterator = status.ErrorsIterator();
                    while (errorIterator.HasNext())
                    {
                        IStatusError error = errorIterator.Next();
                    }
                    return false;
                }
                return true;
            }

            catch (CommunicationTimeoutException e)
            {
                Constants.log.Error("UpdateConfigurationValues() -> The terminal did not answer in time->" + e.Message);
            }
            catch (MaciException e)
            {
                Constants.log.Error("UpdateConfigurationValues() -> A MACI error occurred while sending the configuration->" + e.Message);
            }
            catch (Exception e)
            {
                Constants.log.Error("UpdateConfigurationValues() -> An error occurred while sending the configuration->" + e.Message);
            }
            return false;
        }
        /// <summary>
        /// Synchronizes the device date and time with the current local time using the specified connection parameters.
        /// </summary>
        /// <param name="connectionParams">Connection parameters.</param>
        /// <returns>If the update was successful, true. False otherwise.</returns>
        public bool SetDateTime(ConnectionDTO connectionParams)
        {
            try
            {
                if (!EstablishConnection(connectionParams))
                {
                    return false;
                }
                IDateTimeSettings dateTimeSettings = new DateTimeSettings();
                // Local time is sent, not UTC, while the display format is set to show the UTC
                // offset.
                DateTime currentDateTime = DateTime.Now;
                dateTimeSettings.SetDateTime(currentDateTime.ToString(ISO8601_DATETIME));
                dateTimeSettings.SetHourDisplayFormat(TimeHourDisplayFormat.UTCOFFSET);
                // The settings object was created as DateTimeSettings, so this cast never yields
                // null. No result of the update is checked, so true only means that no exception
                // was thrown.
                maciConfigProxy.UpdateLocalDateTimeSettings(dateTimeSettings as DateTimeSettings);
                return true;
            }
            catch (CommunicationTimeoutException e)
            {
            }
            catch (MaciException e)
            {
            }
            catch (Exception e)
            {
            }
            return false;
        }
    }
}
