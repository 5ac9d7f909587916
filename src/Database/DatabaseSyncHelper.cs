/*
 * Runs a database sync and the device work that surrounds it. PrepareForSync first polls devices
 * through the log manager and then runs the sync. Only on success does it refresh the devices
 * through the device manager. StartDatabaseSync and StartBackgroundSync wrap Sync and turn any
 * exception into SYNC_ERROR. Sync hands the local database path, Constants.DatabaseEncryptionKey
 * and the Constants.DEVICE_SYNC_DETAILS connection values to ZumeroClient.Sync.
 */
using Domain;
using Domain.Enums;
using Domain.Interfaces;
using System;
using System.Threading.Tasks;
using Zumero;

namespace Application.Database
{
    public class DatabaseSyncHelper : IDatabaseSyncHelper
    {
        private readonly IDeviceManagement deviceManager;
        private readonly ILogManager logManager;

        public DatabaseSyncHelper(IDeviceManagement deviceManagementContext, ILogManager logManagerContext)
        {
            deviceManager = deviceManagementContext;
            logManager = logManagerContext;
        }
        /// <summary>
        /// ZumeroClient.Sync runs synchronously inside this method, so UpdateDevices starts only
        /// after the whole sync has finished.
        /// </summary>
        public async Task<SyncResultStatus> PrepareForSync()
        {
            try
            {
                await logManager.PollDevices();

                SyncResultStatus result = StartDatabaseSync();

                if (result == SyncResultStatus.SYNC_SUCCESS)
                {
                    await deviceManager.UpdateDevices();
                    Constants.log.Info("PrepareForSync() -> Pulled down existing user templates for the project");
                }

                return result;
            }
            catch (Exception ex)
            {
                Constants.log.Error("PrepareForSync() -> Exception thrown when preparing for sync->" + ex.Message);
            }

            return SyncResultStatus.SYNC_ERROR;
        }
        private SyncResultStatus StartDatabaseSync()
        {
            try
            {
                return StartBackgroundSync();
            }
            catch (Exception) { }

            return SyncResultStatus.SYNC_ERROR;
        }
        public SyncResultStatus StartBackgroundSync()
        {
            string syncShortErrorMessage = "";
            string errorString = "";

            try
            {
                // Both strings are passed by value, so anything Sync writes into them is not
                // visible here.
                return Sync(errorString, syncShortErrorMessage);
            }
            catch (Exception)
            {
                return SyncResultStatus.SYNC_ERROR;
            }
        }
        public SyncResultStatus Sync(string errorString, string syncShortErrorMessage)
        {
            errorString = "";
            syncShortErrorMessage = "";

            // Progress callback that only logs; phases 1 to 5 map to preparing, uploading,
            // waiting, downloading and applying, and other phase numbers log nothing.
            ZumeroClient.callback_progress_handler callback_handler = (int cancellationToken, int phase, ulong bytesSoFar, ulong bytesTotal) =>
            {
                if (phase == 1)
                {
                    Constants.log.Info("Data Sync - Preparing");
                }
                else if (phase == 2)
                {
                    Constants.log.Info("Data Sync - Uploading");
                }
                else if (phase == 3)
                {
                    Constants.log.Info("Data Sync - Waiting for response");
                }
                else if (phase == 4)
                {
                    // Percentage of the download received so far; for example, 512 of 2048 bytes
                    // gives 0.25, which becomes 25%.
                    int currentPercentage = (int)((float)((double)bytesSoFar / bytesTotal) * 100);
                    Constants.log.Info("Data Sync - Downloading - " + currentPercentage + "%");
                }
                else if (phase == 5)
                {
                    Constants.log.Info("Data Sync - Applying change");
                }
            };

            try
            {
                string databasePath = DatabaseHelper.GetDatabasePath();
                Constants.log.Info("Starting Sync");
                // Requires Constants.DEVICE_SYNC_DETAILS to be set; if it is null, the exception
                // is caught below and the method returns SYNC_ERROR.
                ZumeroClient.Sync(databasePath, Constants.DatabaseEncryptionKey, Constants.DEVICE_SYNC_DETAILS.sync_ws, Constants.DEVICE_SYNC_DETAILS.sync_dbfile, Constants.DEVICE_SYNC_DETAILS.Scheme, Constants.DEVICE_SYNC_DETAILS.sync_un, Constants.DEVICE_SYNC_DETAILS.sync_pw, callback_handler);
                Constants.log.Info("Sync completed successfully");
                return SyncResultStatus.SYNC_SUCCESS;
            }
            catch (Exception ex)
            {
                Constants.log.Error($"Unable to sync ->{ex.Message}, StackTrace->{ex.StackTrace}");
                return SyncResultStatus.SYNC_ERROR;
            }
        }
    }
}
