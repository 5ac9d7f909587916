/*
 * A terminal row made ready for display. Next to the ids, network address and anti-passback
 * settings that SubDeviceModel also holds, it carries the direction and type as readable text and
 * a status string.
 */
namespace Domain.DTOs
{
    public class SubDeviceDetailDTO
    {
        public int subdevice_id { get; set; }
        public string subdevice_name { get; set; }
        public string subdevice_description { get; set; }
        public int direction_id { get; set; }
        public string direction { get; set; }
        public int subdevice_type_id { get; set; }
        public string subdevice_type { get; set; }
        public bool is_active { get; set; }
        public string IPAddress { get; set; }
        public int PortNumber { get; set; }
        public string status { get; set; }
        public int device_id { get; set; }
        public string pin { get; set; }
        public bool enable_antipassback { get; set; }
        public int antipassback_time { get; set; }
    }
}
