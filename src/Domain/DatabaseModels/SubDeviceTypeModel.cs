/*
 * A terminal type id paired with its display name.
 */
namespace Domain.DatabaseModels
{
    public class SubDeviceTypeModel
    {
        public int subdevicetype_id { get; set; }
        public string subdevice_type { get; set; }
    }
}
