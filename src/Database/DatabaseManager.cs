/*
 * Wraps a single encrypted SQLite connection for the device's local data. That data covers time
 * logs of users signing in and out, the device and its sub devices, users and their location
 * links, and user tokens. The constructor derives the encryption key from the registration
 * identifier and publishes the connection in Constants.LocalDatabase, so later instances reuse it.
 * Several methods first call GetDeviceModel, which caches the first device row in
 * Constants.DEVICE_DETAILS so that queries can be scoped to this device's location. Most methods
 * log or swallow exceptions and return false, null, -1 or an empty list rather than throwing.
 */
using Domain;
using Domain.DatabaseModels;
using Domain.DTOs;
using Domain.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Application.Database
{
    public class DatabaseManager : IDatabaseManager
    {
        private string databasePath;
        /// <summary>
        /// Static, so every DatabaseManager instance shares whichever connection a constructor last
        /// assigned; once Constants.LocalDatabase is set, this field mirrors it.
        /// </summary>
        private static SQLiteAsyncConnection databaseAsync;
        private readonly IRegistrationService registrationService;
        /// <summary>
        /// Physical address of the first network interface whose status is Up; it is read only
        /// while no sync details exist yet.
        /// </summary>
        private string macAddress;

        public DatabaseManager(IRegistrationService registrationServiceContext)
        {
            registrationService = registrationServiceContext;

            // The connection is built only while Constants.LocalDatabase is unset; every later
            // instance just copies the published connection in the else branch.
            if (Constants.LocalDatabase == null)
            {
                if (Constants.DEVICE_SYNC_DETAILS == null)
                {
                    // PhysicalAddress.ToString gives the address as hex digits without separators;
                    // FirstOrDefault yields null when no interface is up.
                    macAddress = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();

                    // The registration identifier is used as a pair: element 1 must equal this
                    // machine's address for element 0 to be accepted as the sync user name.
                    if (registrationService.GetIdentifier()?[1] == macAddress)
                    {
                        Constants.DEVICE_SYNC_DETAILS = new SyncParamsDTO { sync_un = registrationService.GetIdentifier()[0] };
                    }
                }

                // The database key is derived from the sync user name, so without sync details the
                // key is null and the check below stops construction.
                Constants.DatabaseEncryptionKey = Constants.DEVICE_SYNC_DETAILS == null ? null : AESCrypt.GetEncryptionKey(Constants.DEVICE_SYNC_DETAILS.sync_un);

                if (string.IsNullOrEmpty(databasePath))
                {
                    databasePath = DatabaseHelper.GetDatabasePath();
                }

                // On this path no connection is created and Constants.LocalDatabase stays unset,
                // so the next construction runs the whole sequence again; the static field keeps
                // its previous value.
                if (string.IsNullOrEmpty(Constants.DatabaseEncryptionKey))
                {
                    Constants.log.Error($"DatabaseManager() -> Database encryption key is null");
                    return;
                }

                // The key makes sqlite-net open the file as encrypted, and the true argument is
                // storeDateTimeAsTicks, so DateTime columns are stored as ticks.
                databaseAsync = new SQLiteAsyncConnection(new SQLiteConnectionString(databasePath, true, key: Constants.DatabaseEncryptionKey));
                Constants.LocalDatabase = databaseAsync;
            }
            else
            {
                databaseAsync = Constants.LocalDatabase;
            }
        }

        /// <summary>
        /// Starts an open time log; logoff_date is passed through from the model as it is. Only
        /// SQLiteException is caught here, so other exception types reach the caller.
        /// </summary>
        public async Task<bool> InsertTimeLog(TimeLogsModel model)
        {
            try
            {
                string sql;
                int queryRes = 0;

                // Only a positive location_wbs_id is written; for 0 or below, the column is left
                // out of the INSERT and the table's own default applies.
                if (model.location_wbs_id > 0)
                {
                    sql = "INSERT INTO tblTimeLogs (location_id, supplier_id, user_id, user_type_id, trade_id, visit_type_id, login_device_id, login_date, logoff_date, is_login_manual_entry, is_failed_identification, location_wbs_id) VALUES (?,?,?,?,?, ?, ?, ?, ?, ?, ?, ?)";
                    queryRes = await databaseAsync.ExecuteAsync(sql, model.location_id, model.supplier_id, model.user_id, model.user_type_id, model.trade_id, model.visit_type_id, model.login_device_id, model.login_date, model.logoff_date, model.is_login_manual_entry, model.is_failed_identification, model.location_wbs_id);
                }
                else
                {
                    sql = "INSERT INTO tblTimeLogs (location_id, supplier_id, user_id, user_type_id, trade_id, visit_type_id, login_device_id, login_date, logoff_date, is_login_manual_entry, is_failed_identification) VALUES (?,?,?,?,?, ?, ?, ?, ?, ?, ?)";
                    queryRes = await databaseAsync.ExecuteAsync(sql, model.location_id, model.supplier_id, model.user_id, model.user_type_id, model.trade_id, model.visit_type_id, model.login_device_id, model.login_date, model.logoff_date, model.is_login_manual_entry, model.is_failed_identification);
                }

                // ExecuteAsync returns the number of affected rows, so one inserted row gives
                // true.
                return queryRes > 0;
            }
            catch (SQLiteException exception)
            {
                Constants.log.Error($"Failed to insert time log : InsertTimeLog->SQLException : {exception.Message}--{exception.StackTrace}");
            }

            return false;
        }
        /// <summary>
        /// Closes a time log identified by time_id by writing the logoff fields. When isWBS is
        /// true, location_wbs_id is overwritten as well; otherwise it keeps its stored value.
        /// Returns false when no row has that time_id or when any exception occurs.
        /// </summary>
        public async Task<bool> UpdateTimeLog(TimeLogsModel model, bool isWBS)
        {
            try
            {
                string sql;
                int queryRes;

                if (isWBS)
                {
                    sql = "UPDATE tblTimeLogs SET logoff_date=?, logoff_device_id=?, is_logoff_manual_entry=?, location_wbs_id=? WHERE time_id = ?";
                    queryRes = await databaseAsync.ExecuteAsync(sql, model.logoff_date, model.logoff_device_id, model.is_logoff_manual_entry, model.location_wbs_id, model.time_id);

                }
                else
                {
                    sql = "UPDATE tblTimeLogs SET logoff_date=?, logoff_device_id=?, is_logoff_manual_entry=? WHERE time_id = ?";
                    queryRes = await databaseAsync.ExecuteAsync(sql, model.logoff_date, model.logoff_device_id, model.is_logoff_manual_entry, model.time_id);
                }

                return queryRes > 0;
            }
            catch (SQLiteException sqlEx)
            {
                Constants.log.Error($"UpdateTimeLog SQLite exception->{sqlEx.StackTrace}->{sqlEx.HResult}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"Unexpected exception in UpdateTimeLog->{ex.StackTrace}");
            }
            return false;
        }
        public async Task<List<DeviceModel>> GetAllDeviceModels()
        {
            try
            {
                // config_settings is the client's global config for this device model followed by
                // the device's own settings. In SQLite, NULL || 'x=1' is NULL, so IFNULL turns a
                // missing global part into '' and gives 'x=1'. The LEFT JOIN keeps devices that
                // have no tblDeviceConfig row.
                string sql = "SELECT IFNULL(DC.global_config_settings,'') || D.config_settings AS config_settings, D.device_id, D.client_id, D.device_unique_id, D.is_active, D.location_id, D.zone_id, D.mobile_number, D.pin, D.os, D.software_version, D.sync_freq, D.software_version_url, D.is_update_available, D.device_model_id " +
                    " FROM tblDevices AS D LEFT JOIN tblDeviceConfig AS DC ON D.client_id = DC.client_id AND D.device_model_id = DC.device_model_id";
                return await databaseAsync.QueryAsync<DeviceModel>(sql);
            }
            catch (SQLiteException exception)
            {
                Constants.log.Error($"Failed to get devices: GetAllDeviceModels->SQLException: {exception.Message}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"Failed to get devices: GetAllDeviceModels->{ex.Message}");
            }
            return null;
        }
        /// <summary>
        /// Treats the first device row as this device and caches it in Constants.DEVICE_DETAILS,
        /// which GetSignedInUsers and GetUsersWithTempId read for the location id. Returns null
        /// without touching the cache when there are no rows or when GetAllDeviceModels returned
        /// null after an error.
        /// </summary>
        public async Task<DeviceModel> GetDeviceModel()
        {
            try
            {
                List<DeviceModel> devices = await GetAllDeviceModels();

                if (devices != null && devices.Count > 0)
                {
                    Constants.DEVICE_DETAILS = devices[0];
                    return devices[0];
                }
            }
            catch (SQLiteException) { }
            catch (Exception) { }
            return null;
        }
        public async Task<List<TimeLogsModel>> GetExistingTimeLogEntries(int location_id)
        {
            try
            {
                // An entry is open while logoff_date is NULL, meaning the user is still signed in
                // at this location.
                string sql = "SELECT * FROM tblTimeLogs WHERE location_id = ? AND logoff_date IS NULL";

                // The id is bound as text; SQLite applies the column's numeric affinity in the
                // comparison, so '12' still matches a stored 12.
                return await databaseAsync.QueryAsync<TimeLogsModel>(sql, location_id.ToString());
            }
            catch (SQLiteException exception)
            {
                Constants.log.Error($"Failed to get timelog data: GetExistingTimeLogEntries->SQLException: {exception.Message}{exception.StackTrace}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"Failed to get timelog data->{ex.Message}{ex.StackTrace}");
            }

            return null;
        }
        /// <summary>
        /// Uses the same open-entry rule narrowed to one user; an empty list means this user has
        /// nothing open at the location, while null means the query failed.
        /// </summary>
        public async Task<List<TimeLogsModel>> GetExistingTimeLogsEntriesForUser(int location_id, int user_id)
        {

            try
            {
                string sql = "SELECT * FROM tblTimeLogs WHERE location_id = ? AND user_id = ? AND logoff_date IS NULL";

                return await databaseAsync.QueryAsync<TimeLogsModel>(sql, location_id.ToString(), user_id.ToString());
            }
            catch (SQLiteException exception)
            {
                Constants.log.Error($"Failed to get timelog data: GetExistingTimeLogsEntriesForUser->SQLException: {exception.Message}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"Failed to get timelog data for user->{ex.Message}");
            }
            return null;
        }
        public async Task<List<SubDeviceDirectionModel>> GetDeviceDirections()
        {
            try
            {
                // Reads the whole direction lookup table unfiltered; any error is swallowed and
                // yields null.
                string sql = "SELECT * FROM tblSubDeviceDirections";

                return await databaseAsync.QueryAsync<SubDeviceDirectionModel>(sql);
            }
            catch (SQLiteException) { }
            catch (Exception) { }
            return null;
        }
        public async Task<List<SubDeviceTypeModel>> GetSubDeviceTypes()
        {
            try
            {
                string sql = "SELECT * FROM tblSubDeviceTypes";

                return await databaseAsync.QueryAsync<SubDeviceTypeModel>(sql);
            }
            catch (SQLiteException) { }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Lists sub devices belonging to this device only, with the device found through
        /// GetDeviceModel. Returns null when there is no device row.
        /// </summary>
        public async Task<List<SubDeviceModel>> GetSubDevices(bool filterOnActiveDevices)
        {
            try
            {
                string query = "SELECT * FROM tblSubDevices WHERE device_id = ?";

                DeviceModel device = await GetDeviceModel();

                if (device != null)
                {
                    if (filterOnActiveDevices)
                    {
                        // The active filter is appended before the query runs, giving "... WHERE
                        // device_id = ? AND is_active = 1".
                        query += " AND is_active = 1";
                    }

                    return await databaseAsync.QueryAsync<SubDeviceModel>(query, device.device_id.ToString());
                }
            }
            catch (SQLiteException) { }
            catch (Exception) { }
            return null;
        }
        public async Task<SubDeviceModel> GetSubDeviceDetail(string subdevice_id)
        {
            try
            {
                string sql = "SELECT * FROM tblSubDevices WHERE subdevice_id = ?";

                // subdevice_id arrives as a string and is bound as given; the first match is
                // returned, or null when none exists.
                List<SubDeviceModel> subDevicesList = await databaseAsync.QueryAsync<SubDeviceModel>(sql, subdevice_id);

                if (subDevicesList != null && subDevicesList.Count > 0)
                {
                    return subDevicesList[0];
                }
            }
            catch (SQLiteException) { }
            catch (Exception) { }
            return null;
        }
        public async Task<SubDeviceTypeModel> GetDeviceType(int typeId)
        {
            try
            {
                // Lookup by type id: returns the first matching type, or null when there is no
                // match or any exception occurs.
                string sql = "SELECT * FROM tblSubDeviceTypes WHERE subdevicetype_id = ?";
                List<SubDeviceTypeModel> deviceTypes = await databaseAsync.QueryAsync<SubDeviceTypeModel>(sql, typeId.ToString());
                return deviceTypes.Count > 0 ? deviceTypes[0] : null;
            }
            catch (SQLiteException) { }
            catch (Exception) { }
            return null;
        }
        public async Task<SubDeviceDirectionModel> GetDeviceDirection(int directionId)
        {
            try
            {
                // The same lookup pattern as GetDeviceType, applied to directions keyed by
                // direction_id.
                string sql = "SELECT * FROM tblSubDeviceDirections WHERE direction_id = ?";
                List<SubDeviceDirectionModel> deviceDirections = await databaseAsync.QueryAsync<SubDeviceDirectionModel>(sql, directionId.ToString());
                return deviceDirections.Count > 0 ? deviceDirections[0] : null;
            }
            catch (SQLiteException) { }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Returns true when no other sub device of this device already uses the given IPAddress.
        /// With addDevice false, the device's own subdevice_id is excluded so that an edited device
        /// may keep its address. Any exception, including one raised because no device row exists,
        /// returns false, so the address is treated as not valid.
        /// </summary>
        public async Task<bool> ValidateIPAddress(SubDeviceModel device, bool addDevice)
        {
            try
            {
                DeviceModel deviceModel = await GetDeviceModel();

                string sql;
                List<SubDeviceModel> devices = new List<SubDeviceModel>();

                if (addDevice)
                {
                    sql = "SELECT * FROM tblSubDevices WHERE IPAddress = ? AND device_id = ?";
                    devices = await databaseAsync.QueryAsync<SubDeviceModel>(sql, device.IPAddress, deviceModel.device_id.ToString());
                }
                else
                {
                    sql = "SELECT * FROM tblSubDevices WHERE IPAddress = ? AND subdevice_id <> ? AND device_id = ?";
                    devices = await databaseAsync.QueryAsync<SubDeviceModel>(sql, device.IPAddress, device.subdevice_id.ToString(), deviceModel.device_id.ToString());
                }

                // Any matching row means the address is taken; for example, one row gives Count 1
                // and the method returns false.
                return (devices.Count > 0) ? false : true;
            }
            catch (SQLiteException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public async Task<bool> AddSubDevice(SubDeviceModel device)
        {
            try
            {
                // The next id is one above the current maximum; for example, a largest
                // subdevice_id of 7 gives 8. It is written into the model before InsertAsync so
                // the row is stored under that id.
                string newIdQuery = "SELECT (MAX(subdevice_id) + 1) as newId FROM tblSubDevices;";

                List<Result> newIdCountRes = await databaseAsync.QueryAsync<Result>(newIdQuery);
                device.subdevice_id = newIdCountRes[0].newId;

                // InsertAsync maps the model's properties to tblSubDevices columns and returns the
                // number of rows inserted.
                int result = await databaseAsync.InsertAsync(device);

                return (result > 0);
            }
            catch (SQLiteException exception)
            {
                Constants.log.Error($"Failed to add sub device: AddSubDevice->SQLException: {exception.Message}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"Failed to add sub device->{ex.Message}");
            }
            return false;
        }
        public async Task<bool> UpdateSubDevice(SubDeviceModel device)
        {
            try
            {
                // UpdateAsync matches the row by the model's mapped primary key and overwrites
                // every mapped column; 0 rows means no sub device had that key.
                int result = await databaseAsync.UpdateAsync(device);
                return (result > 0);
            }
            catch (SQLiteException exception)
            {
                Constants.log.Error($"Failed to update sub device: UpdateSubDevice->SQLException: {exception.Message}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"Failed to update sub device->{ex.Message}");
            }
            return false;
        }
        public async Task<bool> RemoveSubDevice(int subDeviceId)
        {
            try
            {
                // Deletes by id only; false means no row had that id or an exception was
                // swallowed.
                string sql = "DELETE FROM tblSubDevices WHERE subdevice_id = ?";

                int result = await databaseAsync.ExecuteAsync(sql, subDeviceId.ToString());

                return (result > 0);
            }
            catch (SQLiteException) { }
            catch (Exception) { }
            return false;
        }
        public async Task<List<ExistingUserTokenDTO>> GetExistingUserTokens(int location_id)
        {
            try
            {
                // Collects users at the location that have token data of type 55, together with
                // their names. A user linked to several locations contributes one candidate row
                // per link before the location filter is applied.
                string sql = "SELECT [tblUsers].[user_id], [token_data], [first_name], [last_name]" +
                    " FROM [tblUserTokens]" +
                    " LEFT JOIN [tblUsers] ON [tblUsers].[user_id]=[tblUserTokens].[user_id]" +
                    " LEFT JOIN [tblUserLocations] ON [tblUsers].[user_id] = [tblUserLocations].[user_id]" +
                    "WHERE [token_type_id] = 55 AND [token_data] IS NOT NULL AND [location_id] = ?";

                return await databaseAsync.QueryAsync<ExistingUserTokenDTO>(sql, location_id.ToString());
            }
            catch (SQLiteException exception)
            {
                Constants.log.Error($"Failed to get existing tokens: GetExistingUserTokens->SQLException: {exception.Message}{exception.StackTrace}");
            }

            catch (Exception ex)
            {
                Constants.log.Error($"Failed to get existing user tokens: GetExistingUserTokens->{ex.Message}{ex.StackTrace}");
            }
            return null;
        }
        public async Task<List<UserModel>> GetProjectUsers(int location_id)
        {
            try
            {
                // Returns one row per user-location link that matches the location, with columns
                // from both tables mapped into UserModel.
                string sql = "SELECT * FROM [tblUsers] as U INNER JOIN [tblUserLocations] as UL ON (UL.[user_id] = U.[user_id]) WHERE UL.[location_id] = ?";

                return await databaseAsync.QueryAsync<UserModel>(sql, location_id.ToString());
            }
            catch (SQLiteException) { }
            catch (Exception) { }
            return null;
        }
        public async Task<List<OperativeDetailModel>> GetSignedInUsers()
        {
            List<OperativeDetailModel> signedInUsers = new List<OperativeDetailModel>();
            // Loads and caches the device row first, because the query below needs its
            // location_id.
            if (Constants.DEVICE_DETAILS == null)
            {
                await GetDeviceModel();
            }

            // Lists users whose time log at this device's location is still open, newest sign-in
            // first.
            string sql = "SELECT U.[user_id], [location_id], U.[first_name], U.[last_name], [login_date]" +
                " FROM [tblTimeLogs] as TL INNER JOIN [tblUsers] as U ON(TL.[user_id] = U.[user_id])" +
                " WHERE [location_id] = ? AND TL.[logoff_date] IS NULL ORDER BY TL.[login_date] DESC";
            try
            {
                // If no device row exists, reading location_id throws; the generic catch logs it
                // and the method returns the empty list created above.
                signedInUsers = await databaseAsync.QueryAsync<OperativeDetailModel>(sql, Constants.DEVICE_DETAILS.location_id.ToString());
            }
            catch (SQLiteException ex)
            {
                Constants.log.Error($"Error when getting signed in users->{ex.StackTrace}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"Error when getting signed in users->{ex.Message}");
            }
            return signedInUsers;
        }
        public async Task<int> AddUserAndGetId(UserModel userModel)
        {
            try
            {
                // MAX + 1 gives a provisional id that is stored in temp_user_id, not in user_id;
                // for example, a largest user_id of 40 gives a temp_user_id of 41.
                string newIdQuery = "SELECT (MAX(user_id) + 1) as newId FROM tblUsers";

                List<Result> newIdCountRes = await databaseAsync.QueryAsync<Result>(newIdQuery);
                userModel.temp_user_id = newIdCountRes[0].newId;

                int result = await databaseAsync.InsertAsync(userModel);

                if (result > 0)
                {
                    // Returns whatever user_id the model holds after InsertAsync, and -1 when
                    // nothing was inserted or an exception occurred.
                    return userModel.user_id;
                }

            }
            catch (SQLiteException ex)
            {
                Constants.log.Error($"SQLiteException in AddUserAndGetID->{ex.Message}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"Generic exception when adding user->{ex.Message}");
            }
            return -1;
        }
        public async Task<bool> AddUserProject(int user_id, int location_id)
        {
            try
            {
                // Links a user to a location; both ids are written as given, and the method
                // returns true when one row is inserted.
                string queryString = "INSERT INTO tblUserLocations (user_id, location_id) VALUES (?, ?)";
                int res = await databaseAsync.ExecuteAsync(queryString, user_id, location_id);

                return res > 0;
            }
            catch (SQLiteException sqlEx)
            {
                Constants.log.Error($"SQLiteException when adding UsersProject in AddUserProject->{sqlEx.Message} -> StackTrace->{sqlEx.StackTrace}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"Exception thrown in AddUserProject->{ex.Message} -> StackTrace->{ex.StackTrace}");
            }
            return false;
        }
        public async Task<bool> RemoveUser(int user_id)
        {
            try
            {
                // Only tblUsers is affected here; rows in tblUserLocations, tblUserTokens and
                // tblTimeLogs are left untouched.
                string queryString = "DELETE FROM tblUsers WHERE user_id = ?";
                int res = await databaseAsync.ExecuteAsync(queryString, user_id);

                return res > 0;
            }
            catch (SQLiteException sqlEx)
            {
                Constants.log.Error($"SQLiteException when removing user in RemoveUser->{sqlEx.Message}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"Exception thrown in RemoveUser->{ex.Message}");
            }
            return false;
        }
        public async Task<List<UserModel>> GetUsersWithTempId()
        {
            List<UserModel> result = new List<UserModel>();
            try
            {
                if (Constants.DEVICE_DETAILS == null)
                {
                    await GetDeviceModel();
                }
                // Lists users at this device's location that still carry a temp_user_id, which
                // AddUserAndGetId sets and RemoveTempUserId clears.
                string queryString = "SELECT * FROM [tblUsers] as U INNER JOIN [tblUserLocations] as UL ON (U.[user_id] = UL.[user_id]) WHERE [temp_user_id] IS NOT NULL AND [location_id] = ?";
                result = await databaseAsync.QueryAsync<UserModel>(queryString, Constants.DEVICE_DETAILS.location_id.ToString());

            }
            catch (SQLiteException sqlEx)
            {
                Constants.log.Error($"GetUsersWithTempId threw an SQL exception->{sqlEx.Message}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"GetUsersWithTempId threw an exception->{ex.Message}");
            }
            return result;
        }
        public async Task<bool> RemoveTempUserId(string userId)
        {
            try
            {
                // Clears the provisional id for the user so that GetUsersWithTempId no longer
                // returns them; returns false when no user matched.
                string queryString = "UPDATE tblUsers SET temp_user_id = NULL WHERE user_id = ?";

                int res = await databaseAsync.ExecuteAsync(queryString, userId);

                return res > 0;
            }
            catch (SQLiteException sqlEx)
            {
                Constants.log.Error($"RemoveTempUserId threw an SQLite exception->{sqlEx.Message}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"RemoveTempUserId threw an exception->{ex.Message}");
            }
            return false;
        }
        public async Task<bool> InsertUpdateUserToken(UserTokenModel userToken)
        {
            try
            {
                // The existence check looks only at rows of token type 55 for this user; the
                // update below then targets rows matching the model's own token_type_id.
                string checkSql = "SELECT * FROM tblUserTokens WHERE [user_id] = ? AND [token_type_id] = 55";
                var existing = await databaseAsync.QueryAsync<UserTokenModel>(checkSql, userToken.user_id.ToString());

                if (existing.Count > 0)
                {
                    string updateSql = "UPDATE tblUserTokens SET token_data = ? WHERE user_id = ? AND token_type_id = ?";
                    int resUpdate = await databaseAsync.ExecuteAsync(updateSql, userToken.token_data, userToken.user_id, userToken.token_type_id);

                    return (resUpdate > 0);
                }
                else
                {
                    // When no such row exists, a new token row is inserted with every field taken
                    // from the model.
                    string addSql = "INSERT INTO tblUserTokens (user_id, is_active, revision_no, token_type_id, enrolled_device_id, valid_from, token_data) VALUES (?,?,?,?,?,?,?)";

                    int resAdd = await databaseAsync.ExecuteAsync(addSql, userToken.user_id, userToken.is_active, userToken.revision_no, userToken.token_type_id, userToken.enrolled_device_id, userToken.valid_from, userToken.token_data);
                    return (resAdd > 0);
                }
            }
            catch (SQLiteException sqlEx)
            {
                Constants.log.Error($"SQLiteException thrown in InsertUpdateUserToken()->{sqlEx.Message}");
            }
            catch (Exception ex)
            {
                Constants.log.Error($"Exception thrown in InsertUpdateUserToken()->{ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Row shape for the MAX + 1 queries; QueryAsync maps the newId column alias onto this
        /// property.
        /// </summary>
        public class Result
        {
            public int newId { get; set; }
        }
    }
}
