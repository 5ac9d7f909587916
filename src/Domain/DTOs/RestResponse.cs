/*
 * A REST reply: a success flag and its result text.
 */
namespace Domain.DTOs
{
    public class RestResponse
    {
        public bool success { get; set; }
        public string result { get; set; }
    }
}
