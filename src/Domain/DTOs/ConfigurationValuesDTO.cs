/*
 * A named configuration parameter with its value, both held as strings.
 */
namespace Domain.DTOs
{
    public class ConfigurationValuesDTO
    {
        public string ConfigParameter { get; set; }
        public string Value { get; set; }
    }
}
