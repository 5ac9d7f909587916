/*
 * Connects to a terminal by address and port, then pushes configuration values or sets the
 * terminal's date and time. Each of these operations reports whether it worked.
 */
using Domain.DTOs;
using Morpho.MorphoAccess.Maci;
using System.Collections.Generic;

namespace Domain.Interfaces
{
    public interface IDeviceConfigurationManager
    {
        IConfigProxy CreateConfigProxy(Terminal connectionDetails);
        bool EstablishConnection(ConnectionDTO connectionParams);
        bool UpdateConfigurationValues(ConnectionDTO connectionParams, List<ConfigurationValuesDTO> configValues);
        bool SetDateTime(ConnectionDTO connectionParams);
    }
}
