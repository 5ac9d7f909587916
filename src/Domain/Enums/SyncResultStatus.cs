/*
 * The outcome of a sync attempt: success or error.
 */
namespace Domain.Enums
{
    public enum SyncResultStatus
    {
        SYNC_SUCCESS,
        SYNC_ERROR
    }
}
