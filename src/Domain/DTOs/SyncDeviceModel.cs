/*
 * A device's unique id and whether its data is encrypted.
 */
namespace Domain.DTOs
{
    public class SyncDeviceModel
    {
        public string Unique_device_id { get; set; }
        public bool IsEncrypted { get; set; }
    }
}
