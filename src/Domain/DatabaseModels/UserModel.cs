/*
 * The tblUsers row. sqlite-net fills user_id on insert, so new users are added with it left unset.
 */
using SQLite;

namespace Domain.DatabaseModels
{
    [Table("tblUsers")]
    public class UserModel
    {
        [PrimaryKey, AutoIncrement]
        public int user_id { get; set; }
        public int? temp_user_id { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
    }
}
