/*
 * A direction id paired with its display name.
 */
namespace Domain.DatabaseModels
{
    public class SubDeviceDirectionModel
    {
        public int direction_id { get; set; }
        public string direction { get; set; }
    }
}
