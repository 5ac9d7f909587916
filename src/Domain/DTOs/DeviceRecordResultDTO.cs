/*
 * Records read from a terminal, plus whether that terminal was reached.
 */
using System.Collections.Generic;

namespace Domain.DTOs
{
    public class DeviceRecordResultDTO
    {
        public bool DeviceReached { get; set; }
        public List<DeviceRecordDTO> DeviceRecords { get; set; }
    }
}
