/*
 * Logs polled from in-direction and out-direction terminals, kept separately and combined, plus a
 * flag for whether all terminals were polled.
 */
using Domain.Helpers;
using System.Collections.Generic;

namespace Domain.DTOs
{
    public class InOutDeviceLogsDTO
    {
        public List<LocalLogEntry> InDeviceLogs { get; set; }
        public List<LocalLogEntry> OutDeviceLogs { get; set; }
        public List<LocalLogEntry> AllLogs { get; set; }
        public bool AllDevicesPolled { get; set; }
    }
}
