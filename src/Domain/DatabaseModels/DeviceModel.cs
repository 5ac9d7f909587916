/*
 * A site device row: its id and the location it belongs to.
 */
namespace Domain.DatabaseModels
{
    public class DeviceModel
    {
        public int device_id { get; set; }
        public int location_id { get; set; }
    }
}
