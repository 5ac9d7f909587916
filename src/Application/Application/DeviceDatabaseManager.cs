/*
 * Keeps the user records on biometric terminals in line with the application database, through the
 * MACI library's database proxy and record sets. A connection is opened first; it stores the
 * terminal, a proxy to terminal database 0 and an empty cached record set in shared fields that
 * every later call uses. Each add or remove reads the device's current users into that cache,
 * changes the cache, and then pushes the whole set back to the terminal. Higher-level routines use
 * these steps to move users from temporary IDs to permanent ones. They also add project users,
 * with or without biometric tokens, that are missing or out of date on a device.
 */
using Domain;
using Domain.DatabaseModels;
using Domain.DTOs;
using Domain.DTOs.BiometricFormats;
using Domain.Interfaces;
using Morpho.MorphoAccess.Maci;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;
using System.Text;

namespace Application
{
    public class DeviceDatabaseManager : IDeviceDatabaseManager
    {
        /// <summary>
        /// Terminal returned by the most recent successful connection; replaced on every call to
        /// EstablishTerminalConnection.
        /// </summary>
        private Terminal connectionDetails;
        /// <summary>
        /// Proxy to the connected terminal's database; it stays null until a connection succeeds,
        /// and calls made before then fail inside their own try blocks.
        /// </summary>
        private IDatabaseProxy m_maciDatabaseProxy = null;
        /// <summary>
        /// Local cache of device records. Add, remove and update calls change it and then send it
        /// to the terminal as a whole. It is reset to an empty set whenever a new proxy is created,
        /// so records from an earlier terminal are not carried over.
        /// </summary>
        private IRecordSet m_databaseRecordSet = null;

        protected IDatabaseManager _database;
        private ITerminalConnection terminalConnection;

        /// <summary>
        /// Result of the last GetAllDeviceUsers call, kept in a field and rebuilt on each call.
        /// </summary>
        private DeviceRecordResultDTO deviceRecordResult;

        /// <summary>
        /// Starts the result in the "not reached, no records" state so it has a defined value
        /// before any device call.
        /// </summary>
        public DeviceDatabaseManager(ITerminalConnection terminalConnectionContext, IDatabaseManager databaseManagerContext)
        {
            terminalConnection = terminalConnectionContext;
            _database = databaseManagerContext;

            deviceRecordResult = new DeviceRecordResultDTO()
            {
                DeviceReached = false,
                DeviceRecords = null
            };
        }

        /// <summary>
        /// Establishes the Morpho proxy with the terminal
        /// </summary>
        /// <param name="terminal"></param>
        /// <returns></returns>
        public IDatabaseProxy CreateDatabaseProxy(Terminal terminal)
        {
            try
            {
                // Database index 0 is the database that RetrieveAllPublicFields and the "Database
                // 0" log messages also refer to.
                m_maciDatabaseProxy = terminal.CreateDatabaseProxy(0);

                // The fresh empty cache makes the first RetrieveUsers after connecting take its
                // replace branch instead of its merge branch.
                m_databaseRecordSet = new RecordSet();

                return m_maciDatabaseProxy;
            }
            catch (MaciException ex)
            {
                Constants.log.Error("CreateDatabaseProxy() -> A MACI error occured when creating the database proxy->" + ex.Message);
            }
            catch (Exception ex)
            {
                Constants.log.Error("CreateDatabaseProxy() -> An eror occured whilst creating the database proxy->" + ex.Message);
            }

            // A null return tells EstablishTerminalConnection that the connection failed.
            return null;
        }

        /// <summary>
        /// Update users on devices who's ID's do not match their templates ID's
        /// </summary>
        /// <param name="devices">Sub devices list</param>
        /// <returns></returns>
        public async Task UpdateDeviceUserIds(List<SubDeviceDetailDTO> devices)
        {
            // Set when any device cannot be reached for the current user; the temp-ID flag is then
            // kept so a later run tries that user again.
            bool disconnectedDevice = false;
            try
            {
                var usersWithTempIds = await _database.GetUsersWithTempId();
                // For each user flagged with a temp ID, every device is connected in turn, so the
                // proxy and cache point at a different terminal on each inner pass.
                foreach (var user in usersWithTempIds)
                {
                    disconnectedDevice = false;
                    foreach (var device in devices)
                    {
                        var connectionParams = new ConnectionDTO()
                        {
                            NetworkAddress = device.IPAddress,
                            NetworkPort = device.PortNumber.ToString()
                        };

                        // Each connection replaces the shared proxy and clears the record cache,
                        // so every device is read fresh.
                        bool isConnected = this.EstablishTerminalConnection(connectionParams);
                        if (isConnected)
                        {
                            // When the IDs are equal the device records already use the final ID,
                            // and only the database flag is cleared.
                            if (user.user_id == user.temp_user_id)
                            {
                                // update for user and remove the temp_user_id flag from the local DB, device user ID's already match new user ID
                                await _database.RemoveTempUserId(user.user_id.ToString());
                            }
                            else
                            {
                                string tempUserID = user.temp_user_id.ToString();

                                // Reads the record stored under the temporary ID; if it is absent
                                // on this device, nothing changes there, but the flag can still be
                                // cleared below.
                                DeviceRecordDTO record = this.GetRecord(tempUserID);
                                if (record != null)
                                {
                                    // Re-keys the copied record to the permanent ID. The face is
                                    // built from the first finger's URI so the new record keeps
                                    // the same biometric reference.
                                    record.Identifier = user.user_id.ToString();

                                    record.Face = new Face(record.FirstFinger.URI);

                                    // Adds under the new ID before deleting the old one. If the
                                    // add fails, the temp-ID record stays on the device and the
                                    // user is not left without a record.
                                    if (this.AddRecord(record))
                                    {
                                        this.RemoveRecord(tempUserID);
                                    }
                                }
                            }
                        }
                        else
                        {
                            disconnectedDevice = true;
                        }
                    }

                    // Example: with three devices where the second is unreachable,
                    // disconnectedDevice ends true and the flag stays. The flag is cleared only
                    // when all devices connected.
                    if (!disconnectedDevice)
                    {
                        await _database.RemoveTempUserId(user.user_id.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops processing for all remaining users, and their flags stay in
                // place.
                Constants.log.Error("Exception thrown in UpdateDeviceUserIds ->" + ex.Message);
            }
        }

        /// <summary>
        /// Retrieve an individual record from the device
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <returns></returns>
        public DeviceRecordDTO GetRecord(string id)
        {
            DeviceRecordDTO deviceRecord = null;

            try
            {
                // get the most up to date record
                this.GetAllUsersOnDevice();

                // The Record is disposed after conversion, so only the DTO copy leaves this
                // method.
                using (Record record = m_databaseRecordSet.GetRecord(id))
                {
                    deviceRecord = DeviceRecordDTO.FromMaciRecord(record);
                }
            }
            catch (MaciArgumentException)
            {
                // An ID that is not in the cached set raises MaciArgumentException, and the method
                // returns null.
                Constants.log.Error("Record with the id:" + id + " does not exist");
            }
            catch (MaciException ex)
            {
                Constants.log.Error($"GetRecord({id}) -> A MACI error occurred while retrieving the record set->" + ex.Message);
            }
            catch (Exception ex)
            {
                Constants.log.Error($"GetRecord({id}) -> An error occured whilst retrieving a record from the record set->" + ex.Message);
            }

            return deviceRecord;
        }

        /// <summary>
        /// Adds a user record to the Device
        /// </summary>
        /// <param name="deviceRecord"></param>
        /// <returns></returns>
        public bool AddRecord(DeviceRecordDTO deviceRecord)
        {
            Record record;

            // Conversion is done in its own try so a bad DTO returns false before the device is
            // read or changed.
            try
            {
                record = deviceRecord.ToMaciRecord();
            }
            catch (Exception ex)
            {
                Constants.log.Error("Could not create MACI record->" + ex.Message);

                return false;
            }

            try
            {
                // recieve an updated list of users and add the new record, this will update the users already on the device
                if (this.GetAllUsersOnDevice() == null)
                {
                    return false;
                }

                m_databaseRecordSet.Add(record);

                // The new record exists only in the local cache until this push succeeds.
                if (!this.UpdateTerminal())
                {
                    return false;
                }

                Constants.log.Info("Added user to terminal with user ID->" + deviceRecord.Identifier);

                return true;
            }
            catch (MaciOutOfMemoryException outOfMemoryException)
            {
                Constants.log.Error($"AddRecord({deviceRecord.Identifier}) -> Not enough memory to add a record to the record set->" + outOfMemoryException.Message);

                return false;
            }
            catch (MaciException maciException)
            {
                Constants.log.Error($"AddRecord({deviceRecord.Identifier}) -> A MACI error occurred while adding a record to the record set->" + maciException.Message);

                return false;
            }
            catch (Exception exception)
            {
                Constants.log.Error($"AddRecord({deviceRecord.Identifier}) -> An error occurred while adding a record to the record set->" + exception.Message);

                return false;
            }
        }

        /// <summary>
        /// Adds multiple user records to the Device in one attempt, useful when bulk uploading users
        /// all records will update the terminal once added, rather than several updates when using AddRecord()
        /// </summary>
        /// <param name="records"></param>
        /// <returns></returns>
        public bool AddMultipleUserRecords(List<DeviceRecordDTO> records)
        {
            try
            {
                // Reads the device once for the whole batch, where AddRecord would read it once
                // per record.
                if (this.GetAllUsersOnDevice() == null)
                {
                    return false;
                }

                StringBuilder builder = new System.Text.StringBuilder();

                foreach (var deviceRecord in records)
                {
                    // If a conversion throws partway through, records added before it stay in the
                    // cache but are never pushed, and the method returns false.
                    Record record = deviceRecord.ToMaciRecord();

                    m_databaseRecordSet.Add(record);

                    // Builds the ID list for the log line, e.g. IDs 5 and 9 give "5, 9, " with a
                    // trailing separator.
                    builder.Append(deviceRecord.Identifier + ", ");
                }

                // One push sends every added record along with the existing users.
                if (!this.UpdateTerminal())
                {
                    return false;
                }

                Constants.log.Info("Added multiple records to the VisionPass terminal with ids of->" + builder.ToString());

                return true;
            }
            catch (MaciOutOfMemoryException memEx)
            {
                Constants.log.Error("AddMultipleUserRecords() -> Not enough memory to add the record set->" + memEx.Message);

                return false;
            }
            catch (MaciException maciEx)
            {
                Constants.log.Error("AddMultipleUserRecords() -> A MACI error occurred while adding a record to the record set->" + maciEx.Message);

                return false;
            }
            catch (Exception ex)
            {
                Constants.log.Error("An exception was thrown in the method AddMultipleUserRecords()->" + ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Remove a user record from the device
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool RemoveRecord(string id)
        {
            try
            {
                // get the updated list from the device
                if (this.GetAllUsersOnDevice() == null)
                {
                    return false;
                }

                // The removal affects only the local cache until UpdateTerminal sends the changed
                // set.
                m_databaseRecordSet.Remove(id);

                // update the terminal
                if (!this.UpdateTerminal())
                {
                    return false;
                }

                Constants.log.Info("Removed user from VisionPass Devices->" + id);

                return true;
            }
            catch (MaciException ex)
            {
                Constants.log.Error("Remove Record(" + id + ") -> A Maci error occured whilst removing a user->" + ex.Message);
            }
            catch (Exception ex)
            {
                Constants.log.Error($"RemoveRecord({id}) -> An error occured whilst removing a user from the record set->" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// This method was aimed at resolving a bug present in the XML sync (Rel 2.5.6 and below)
        /// The gist is that user records could be stored on the device but were not fully synced on the database
        /// This method will find all users in the database that do not have templates and are not stored on the device
        /// and add these records to the device
        /// </summary>
        /// <param name="connectionParams"></param>
        /// <returns></returns>
        public async Task<bool> UpdateTerminalWithExistingUsers(ConnectionDTO connectionParams)
        {
            try
            {
                // A failed connection returns false before the database is queried.
                if (this.EstablishTerminalConnection(connectionParams))
                {
                    // Snapshot of the device's users, taken before the helper methods below remove
                    // changed records from the terminal.
                    List<DeviceRecordDTO> existingUsers = this.GetAllUsersOnDevice();
                    if (existingUsers == null)
                    {
                        return false;
                    }
                    List<DeviceRecordDTO> result = new List<DeviceRecordDTO>();

                    // The location ID read on the next line comes from Constants.DEVICE_DETAILS;
                    // GetDeviceModel is called when it is not set yet.
                    if (Constants.DEVICE_DETAILS == null)
                    {
                        await _database.GetDeviceModel();
                    }

                    List<ExistingUserTokenDTO> userTokens = await _database.GetExistingUserTokens(Constants.DEVICE_DETAILS.location_id);

                    // Project users who have a token are excluded, so each user is handled by only
                    // one of the two helpers. For example, if user 7 has a token, they appear only
                    // in the template path.
                    var users = (await _database.GetProjectUsers(Constants.DEVICE_DETAILS.location_id))
                        .Where(x => !userTokens.Any(y => y.user_id == x.user_id)).ToList();

                    // The helpers may already remove changed records from the terminal; the
                    // updated copies are added back in the single batch below.
                    var recordsFromTokens = CreateRecordsForUsersWithTemplates(existingUsers, userTokens);

                    result.AddRange(recordsFromTokens);

                    var recordsFromUsers = CreateRecordsForUsersWithoutTemplates(existingUsers, users);

                    result.AddRange(recordsFromUsers);

                    // When nothing is missing or changed, nothing is pushed and the method still
                    // returns true.
                    if (result.Count > 0)
                    {
                        return this.AddMultipleUserRecords(result);
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Constants.log.Error("UpdateTerminalWithExistingUsers() -> Error when updating device with different users->" + ex.Message + ex.StackTrace);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a list of user records extracted from the existing user tokens that are not on the device
        /// </summary>
        /// <param name="existingUsers">Existing users on the device</param>
        /// <param name="userTokens">User tokens that exist in the project</param>
        /// <returns>List of record to be added to the device</returns>
        public List<DeviceRecordDTO> CreateRecordsForUsersWithTemplates(List<DeviceRecordDTO> existingUsers, List<ExistingUserTokenDTO> userTokens)
        {
            List<DeviceRecordDTO> result = new List<DeviceRecordDTO>();

            foreach (var userToken in userTokens)
            {
                // Device identifiers are strings, so the numeric user ID is converted to a string
                // before the two are compared.
                var match = existingUsers.Find(x => x.Identifier == userToken.user_id.ToString());

                // Users not on the device get a new record whose face is built from the stored
                // token data.
                if (match == null)
                {
                    var record = new DeviceRecordDTO(userToken.user_id.ToString())
                    {
                        FirstName = userToken.first_name,
                        LastName = userToken.last_name,
                        Face = new Face(userToken.token_data)
                    };

                    result.Add(record);
                } 
                else if (match.FirstFingerURI != userToken.token_data ||
                         match.FirstName != userToken.first_name ||
                         match.LastName != userToken.last_name)
                {
                    // GetRecord reads the full current record, so fields that this method does not
                    // set keep their device values.
                    DeviceRecordDTO record = this.GetRecord(userToken.user_id.ToString());
                    if (record != null)
                    {
                        // Removal is pushed to the terminal at once, so the user is off the device
                        // until the caller's batch add re-adds this updated record.
                        this.RemoveRecord(record.Identifier);

                        record.Identifier = userToken.user_id.ToString();
                        record.Face = new Face(userToken.token_data);
                        record.FirstName = userToken.first_name;
                        record.LastName = userToken.last_name;

                        result.Add(record);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a list of user records extracted from the existing users in the database that do not already exist on the device
        /// </summary>
        /// <param name="existingUsers">Existing users on the device</param>
        /// <param name="users">Users in the project</param>
        /// <returns>List of record to be added to the device</returns>
        public List<DeviceRecordDTO> CreateRecordsForUsersWithoutTemplates(List<DeviceRecordDTO> existingUsers, List<UserModel> users)
        {
            List<DeviceRecordDTO> result = new List<DeviceRecordDTO>();

            foreach (var user in users)
            {
                // Matching is by identifier only; any biometric data on the device is not compared
                // in this path.
                var match = existingUsers.Find(x => x.Identifier == user.user_id.ToString());

                // Users not on the device get a name-only record with no biometric data set.
                if (match == null)
                {
                    var record = new DeviceRecordDTO(user.user_id.ToString())
                    {
                        FirstName = user.first_name,
                        LastName = user.last_name
                    };

                    result.Add(record);
                }
                else if (match.FirstName != user.first_name ||
                         match.LastName != user.last_name)
                {
                    // Updating from the full device record keeps any biometric data it already
                    // holds, and only the names are replaced.
                    DeviceRecordDTO record = this.GetRecord(user.user_id.ToString());
                    if (record != null)
                    {
                        // As in the template path, the old record is removed from the terminal now
                        // and the replacement is added later by the caller.
                        this.RemoveRecord(record.Identifier);

                        record.Identifier = user.user_id.ToString();
                        record.FirstName = user.first_name;
                        record.LastName = user.last_name;

                        result.Add(record);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Update the terminal with new user records
        /// </summary>
        /// <returns></returns>
        public bool UpdateTerminal()
        {
            bool success = false;

            try
            {
                // Sends the entire cached set, so the result on the terminal depends on the cache
                // having been refreshed from the device first.
                m_maciDatabaseProxy.UpdateTerminal(m_databaseRecordSet as RecordSet);

                Constants.log.Info("Updated the VissionPass terminal");

                // Becomes true only when the push did not throw; every exception leaves the method
                // returning false.
                success = true;
            }
            catch (DatabaseException)
            {
                Constants.log.Error("UpdateTerminal() -> Database 0 has not been created.");
            }
            catch (MaciException ex)
            {
                Constants.log.Error("UpdateTerminal() -> A MACI error occurred while updating users on the terminal->" + ex.Message);
            }
            catch (Exception ex)
            {
                Constants.log.Error("UpdateTerminal() -> An error occurred while updating users on the terminal->" + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Retrieves all user Id's currently on the terminal
        /// </summary>
        /// <returns>The user ids</returns>
        public string[] RetrieveAllUserIDs()
        {
            // Null means the IDs could not be read, while an empty array means the device was read
            // and holds no users; GetAllUsersOnDevice depends on this difference.
            string[] defaultIDs = null;

            try
            {
                // Reads only the public fields for database 0, which is enough to get each
                // record's ID without the full user data.
                RecordSet result = m_maciDatabaseProxy.RetrieveAllPublicFields(0);

                // Count is converted to int to set the list's initial capacity.
                List<string> userIDs = new List<string>((int)result.Count());

                IRecordSetIterator iterator = result.Iterator();

                while (iterator.HasNext())
                {
                    userIDs.Add(iterator.Next().GetRecordId());
                }

                defaultIDs = userIDs.ToArray();
            }
            catch (DatabaseException)
            {
                Constants.log.Info("RetrieveAllUserIDs -> Database not created");
            }
            catch (MaciException ex)
            {
                Constants.log.Error("RetrieveAllUserIDs -> A Maci error occured whilst retreiving user ID->" + ex.Message);
            }
            catch (Exception ex)
            {
                Constants.log.Error("RetrieveAllUserIDs -> Exception thrown when retreiving user IDs->" + ex.Message);
            }

            return defaultIDs;
        }

        /// <summary>
        /// Retrieves all users currently on the device and their fingers
        /// </summary>
        /// <returns>All users on the device with finger data, or null if they could not be read</returns>
        public List<DeviceRecordDTO> GetAllUsersOnDevice()
        {
            DeviceRecordDTO deviceRecordDTO = null;
            List<DeviceRecordDTO> foundRecords = new List<DeviceRecordDTO>();

            string[] ids = this.RetrieveAllUserIDs();

            // A null ID list means the device could not be read. Returning null here lets
            // AddRecord, RemoveRecord and the other callers stop before they push an incomplete
            // set.
            if (ids == null)
            {
                return null;
            }

            // With zero IDs this block is skipped and an empty list is returned, which means the
            // device was read successfully.
            if (ids != null && ids.Length > 0)
            {
                // Loads full user data into m_databaseRecordSet; its boolean result is not
                // checked, and missing records show up in the lookup below instead.
                this.RetrieveUsers(ids);

                try
                {
                    foreach (var id in ids)
                    {
                        // Any ID that cannot be found in the cache throws, and the whole result
                        // becomes null rather than a partial list.
                        using (Record record = m_databaseRecordSet.GetRecord(id))
                        {
                            // convert the record to a device record
                            deviceRecordDTO = DeviceRecordDTO.FromMaciRecord(record);
                        }

                        foundRecords.Add(deviceRecordDTO);
                    }
                }
                catch (MaciArgumentException argEx)
                {
                    Constants.log.Error("GetAllUsersOnDevice() -> Record with identifier does not exist->" + argEx.Message);
                    return null;
                }
                catch (MaciException maciEx)
                {
                    Constants.log.Error("GetAllUsersOnDevice() -> A MACI error occurred while retrieving a record from the record set->" + maciEx.Message);
                    return null;
                }
                catch (Exception ex)
                {
                    Constants.log.Error("GetAllUsersOnDevice() -> An error occurred while retrieving a record from the record set->" + ex.Message);
                    return null;
                }
            }

            return foundRecords;
        }

        /// <summary>
        /// Establishes a connection with the device
        /// </summary>
        /// <param name="connectionParams">The device connection parameters</param>
        /// <returns>Boolean for terminal connection result</returns>
        public bool EstablishTerminalConnection(ConnectionDTO connectionParams)
        {
            try
            {
                // Every connection replaces the shared terminal, proxy and record cache, so all
                // later calls act on this terminal until the next connection.
                connectionDetails = terminalConnection.ConnectToTerminal(connectionParams);

                if (connectionDetails != null)
                {
                    m_maciDatabaseProxy = CreateDatabaseProxy(connectionDetails);

                    // A connection only counts as successful once a database proxy exists, since
                    // every device operation goes through it.
                    return m_maciDatabaseProxy != null;
                }
            }
            catch (Exception ex)
            {
                Constants.log.Error("EstablishTerminalConnection() -> An error occurred while connecting to the terminal->" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Gets a list of users in the Morpho database
        /// </summary>
        /// <param name="connectionParams">The device connection parameters</param>
        /// <returns>DeviceRecordResultDTO</returns>
        public DeviceRecordResultDTO GetAllDeviceUsers(ConnectionDTO connectionParams)
        {
            try
            {
                // Reset on each call so no result from an earlier device leaks into this one.
                deviceRecordResult = new DeviceRecordResultDTO { DeviceReached = false, DeviceRecords = null };

                if (this.EstablishTerminalConnection(connectionParams))
                {
                    // DeviceReached is set once the connection succeeds, even if reading fails.
                    // Callers therefore see null records when the read failed, an empty list when
                    // the device has no users, and DeviceReached false when it was not reached.
                    deviceRecordResult.DeviceRecords = this.GetAllUsersOnDevice();
                    deviceRecordResult.DeviceReached = true;
                }
            }
            catch (Exception)
            {
            }

            return deviceRecordResult;
        }

        /// <summary>
        /// Setup for the users to upload
        /// </summary>
        /// <param name="identifiers">List of users</param>
        /// <returns></returns>
        public bool RetrieveUsers(string[] identifiers)
        {
            bool success = false;

            try
            {
                // Builds a request set of records that hold only an identifier; the proxy is asked
                // to fetch the full data for each.
                IRecordSet databaseRecordSetLoad = new RecordSet();

                foreach (var identifier in identifiers)
                {
                    Record record = new Record(identifier);

                    databaseRecordSetLoad.Add(record);
                }

                // With no identifiers the terminal is not called, and the method counts this as
                // success.
                if (databaseRecordSetLoad.Count() == 0)
                {
                    Constants.log.Info("List of identifiers is empty, nothing to retrieve.");

                    return true;
                }

                // return list of users from device
                Stopwatch stopwatch = Stopwatch.StartNew();
                // The merge further down treats the records in this request set as holding the
                // retrieved data after this call.
                IStatusSet statusSet = m_maciDatabaseProxy.RetrieveUsers(databaseRecordSetLoad as RecordSet);
                stopwatch.Stop();

                // check if loaded data are not available or something happened during the export (file syntax, signature, wrong format etc.)
                if (statusSet.GetGlobalStatus() != StatusValue.SUCCESS)
                {
                    IStatusSetIterator statusIter = statusSet.WarningsIterator();
                    bool first = true;
                    StringBuilder message = new StringBuilder("  { ");
                    while (statusIter.HasNext())
                    {
                        IStatus status = statusIter.Next();
                        StatusValue statusValue = status.GetValue();

                        // Unknown identifiers, duplicate identifiers and not all databases used
                        // are expected outcomes and are left out of the warning log.
                        if (statusValue != StatusValue.IDENTIFIER_NOT_EXISTS &&
                            statusValue != StatusValue.SAME_IDENTIFIER &&
                            statusValue != StatusValue.WARNING_NOT_ALL_BASES_USED)
                        {
                            if (first)
                            {
                                message.AppendFormat("{0} = {1}", status.GetIdentifier(), statusValue);
                                first = false;
                            }
                            else
                            {
                                message.AppendFormat(", {0} = {1}", status.GetIdentifier(), statusValue);
                            }
                        }
                    }

                    // The warning line is logged only if at least one status passed the filter,
                    // which is when first was set to false.
                    if (!first)
                    {
                        message.Append(" }");
                        Constants.log.Info("RetrieveUsers() -> Warnings when retrieving users->" + message);
                    }

                    message.Clear();

                    message.Append("  { ");
                    statusIter = statusSet.ErrorsIterator();
                    first = true;
                    while (statusIter.HasNext())
                    {
                        IStatus status = statusIter.Next();
                        if (first)
                        {
                            message.AppendFormat("{0} = {1}", status.GetIdentifier(), status.GetValue());
                            first = false;
                        }
                        else
                        {
                            message.AppendFormat(", {0} = {1}", status.GetIdentifier(), status.GetValue());
                        }
                    }

                    // Any error status returns false before the merge, so the cache is left as it
                    // was.
                    if (!first)
                    {
                        message.Append(" }");
                        Constants.log.Error("RetrieveUsers() -> Errors when retrieving users->" + message);
                        return false;
                    }
                }
                else
                {
                    success = true;
                }

                // A non-empty cache is merged by ID. For example, a cache holding 1 and 2 merged
                // with a load of 2 and 3 drops the old 2, then adds 2 and 3, giving 1, 2 and 3
                // with fresh data for 2.
                if (m_databaseRecordSet != null && m_databaseRecordSet.Count() > 0)
                {
                    Constants.log.Info("Local list is not empty, update will be performed.");
                    IRecordSetIterator iterator = databaseRecordSetLoad.Iterator();
                    while (iterator.HasNext())
                    {
                        IRecord record = iterator.Next();
                        string id = record.GetRecordId();

                        if (m_databaseRecordSet.Contains(id))
                        {
                            m_databaseRecordSet.Remove(id);
                        }

                        m_databaseRecordSet.Add(record as Record);
                    }
                }
                else
                {
                    // An empty or null cache is replaced by the loaded set.
                    m_databaseRecordSet = databaseRecordSetLoad;
                }
            }
            catch (DatabaseException)
            {
                // Raised when database 0 does not exist, or when the terminal's mode does not
                // allow users to be exported.
                Constants.log.Error("RetrieveUsers() -> Database 0 has not been created or users cannot be exported due to terminal mode.");
            }
            catch (MaciException ex)
            {
                Constants.log.Error("RetrieveUsers() -> A MACI error occurred while retrieving user data from the terminal->" + ex.Message);
            }
            catch (Exception ex)
            {
                Constants.log.Error("RetrieveUsers() -> An error occurred while retrieving user data from the terminal->" + ex.Message);
            }

            return success;
        }
    }
}
