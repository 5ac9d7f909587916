/*
 * A user's id and names together with that user's token data, held as a string.
 */
namespace Domain.DTOs
{
    public class ExistingUserTokenDTO
    {
        public int user_id { get; set; }
        public string token_data { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
    }
}
