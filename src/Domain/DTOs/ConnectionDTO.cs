/*
 * A terminal's network address and port, the port held as a string.
 */
namespace Domain.DTOs
{
    public class ConnectionDTO
    {
        public string NetworkAddress { get; set; }
        public string NetworkPort { get; set; }
    }
}
