/*
 * A signed-in user: ids, names and the sign-in date as text.
 */
namespace Domain.DatabaseModels
{
    public class OperativeDetailModel
    {
        public int user_id { get; set; }
        public int location_id { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string login_date { get; set; }
    }
}
