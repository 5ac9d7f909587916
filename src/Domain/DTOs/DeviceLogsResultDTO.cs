/*
 * Logs read from one terminal, plus whether that terminal was reached.
 */
using Domain.Helpers;
using System.Collections.Generic;

namespace Domain.DTOs
{
    public class DeviceLogsResultDTO
    {
        public bool DeviceReached { get; set; }
        public List<LocalLogEntry> Logs { get; set; }
    }
}
