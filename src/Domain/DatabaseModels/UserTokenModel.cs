/*
 * A user's stored token: raw bytes with revision and type numbers, the device it was enrolled on,
 * an int active flag and nullable validity bounds.
 */
using System;

namespace Domain.DatabaseModels
{
    public class UserTokenModel
    {
        public int user_id { get; set; }
        public int is_active { get; set; }
        public int enrolled_device_id { get; set; }
        public byte[] token_data { get; set; }
        public int revision_no { get; set; }
        public int token_type_id { get; set; }
        public DateTime? valid_from { get; set; }
        public DateTime? valid_to { get; set; }
    }
}
