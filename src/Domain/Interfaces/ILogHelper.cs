/*
 * Declares how a terminal's log entries are read, and how that log is cleared, through an
 * ILogProxy that the caller passes in on each call.
 */
using Domain.Helpers;
using Morpho.MorphoAccess.Maci;
using System.Collections.Generic;

namespace Domain.Interfaces
{
    public interface ILogHelper
    {
        List<LocalLogEntry> RetrieveLogs(LocalLogFilterCriteria filter, int device_id, ILogProxy maciLogProxy);
        bool ClearLogs(ILogProxy maciLogProxy);
    }
}
