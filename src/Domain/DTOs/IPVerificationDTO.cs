/*
 * Whether an IP check succeeded, with a message to show.
 */
namespace Domain.DTOs
{
    public class IPVerificationDTO
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
