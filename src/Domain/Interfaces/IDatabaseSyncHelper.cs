/*
 * Prepares and runs the local database's sync, each step returning a SyncResultStatus.
 */
using Domain.Enums;
using System.Threading.Tasks;

namespace Domain.Interfaces
{
    public interface IDatabaseSyncHelper
    {
        Task<SyncResultStatus> PrepareForSync();
        SyncResultStatus StartBackgroundSync();
        SyncResultStatus Sync(string errorString, string syncShortErrorMessage);
    }
}
