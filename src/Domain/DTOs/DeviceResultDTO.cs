/*
 * Whether a device operation succeeded, with a message to show.
 */
namespace Domain.DTOs
{
    public class DeviceResultDTO
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
