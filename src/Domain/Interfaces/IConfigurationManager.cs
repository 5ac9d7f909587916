/*
 * Reads and writes named configuration values as strings. GetConfiguration takes the keys wanted,
 * and UpdateConfiguration reports success.
 */
using Domain.DTOs;
using System.Collections.Generic;

namespace Domain.Interfaces
{
    public interface IConfigurationManager
    {
        void CreateConfigProxy();
        Dictionary<string, string> GetAllConfiguration();
        Dictionary<string, string> GetConfiguration(List<string> config);
        bool UpdateConfiguration(List<ConfigurationValuesDTO> values);
    }
}
