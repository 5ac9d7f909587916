/*
 * The tblSubDevices row for one terminal, holding its network address, direction, type and
 * anti-passback settings. sqlite-net maps each property to the column of the same name.
 */
using SQLite;

namespace Domain.DatabaseModels
{
    [Table("tblSubDevices")]
    public class SubDeviceModel
    {
        [PrimaryKey]
        public int subdevice_id { get; set; }
        public int device_id { get; set; }
        public string subdevice_name { get; set; }
        public string subdevice_description { get; set; }
        public int direction_id { get; set; }
        public int subdevice_type_id { get; set; }
        public bool is_active { get; set; }
        public string IPAddress { get; set; }
        public int PortNumber { get; set; }
        public string pin { get; set; }
        public bool enable_antipassback { get; set; }
        public int antipassback_time { get; set; }
    }
}
