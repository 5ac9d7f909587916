/*
 * One time log row for a user at a location, recording the devices and dates of sign-in and
 * sign-off, whether each was entered by hand, and whether identification failed. Dates are
 * strings, and comparing them as text follows time order only as long as the fixed yyyy-MM-dd
 * HH:mm:ss form is kept.
 */
namespace Domain.DatabaseModels
{
    public class TimeLogsModel
    {
        public int time_id { get; set; }
        public int location_id { get; set; }
        public int supplier_id { get; set; }
        public int user_id { get; set; }
        public int user_type_id { get; set; }
        public int trade_id { get; set; }
        public int visit_type_id { get; set; }
        /// <summary>
        /// These are the devices that recorded the sign-in and the sign-off.
        /// </summary>
        public int login_device_id { get; set; }
        public int logoff_device_id { get; set; }
        /// <summary>yyyy-MM-dd HH:mm:ss</summary>
        public string login_date { get; set; }
        /// <summary>yyyy-MM-dd HH:mm:ss, null while signed in</summary>
        public string logoff_date { get; set; }
        public bool is_login_manual_entry { get; set; }
        public bool is_logoff_manual_entry { get; set; }
        public bool is_failed_identification { get; set; }
        public int location_wbs_id { get; set; }
    }
}
