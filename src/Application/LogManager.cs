/*
 * Reads access logs from networked terminals, turns passing user-control taps into sign-in and
 * sign-off time log rows, saves them through the database manager and clears the terminals once
 * saving succeeds. PollDevices is the entry point: it loads the active sub-devices once and splits
 * them by direction_id into groups 3, 1 and 2 together, and 4, each handled by its own Process
 * method. Every terminal call goes through EstablishTerminalConnection, which stores the
 * connection and log proxy in instance fields that GetLogs and the delete methods then read, so a
 * connect must come before each use of the proxy. The in/out path shares the inDeviceLogs and
 * outDeviceLogs fields with CreateNewTimeLogRecord, which removes the entries it consumes.
 * User-modification events are routed to SaveUserTokens, which stores finger tokens and pushes
 * users to every active terminal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain;
using Domain.DatabaseModels;
using Domain.DTOs;
using Domain.Interfaces;
using Morpho.MorphoAccess.Maci;

namespace Application
{
    /// <summary>
    /// Per-call state (current proxy, connection and working log lists) lives in fields, so results
    /// depend on the most recent EstablishTerminalConnection and the most recent in/out poll made
    /// through this instance.
    /// </summary>
    public class LogManager : ILogManager
    {
        /// <summary>
        /// Proxy for the device most recently connected; it is reassigned only when
        /// ConnectToTerminal returns a terminal, and becomes null when proxy creation then fails.
        /// </summary>
        private ILogProxy m_maciLogProxy;
        public Terminal terminal;
        protected IDatabaseManager _database;
        /// <summary>
        /// Used only by SaveUserTokens, with its own terminal connection separate from the log
        /// proxy.
        /// </summary>
        private IDeviceDatabaseManager deviceDatabaseManager;
        private ITerminalConnection terminalConnection;
        private ILogHelper logHelper;
        /// <summary>
        /// Terminal returned by the last ConnectToTerminal call, possibly null.
        /// </summary>
        public Terminal connectionDetails;
        /// <summary>
        /// Working copy of the in-device logs for the current in/out poll; CreateNewTimeLogRecord
        /// and ProcessInAndOutDeviceLogs replace it with filtered lists as entries are consumed.
        /// </summary>
        private List<Domain.Helpers.LocalLogEntry> inDeviceLogs;
        /// <summary>
        /// Out-device logs still unpaired; CreateNewTimeLogRecord removes each out tap it uses as a
        /// logoff, and whatever remains becomes zero-length rows.
        /// </summary>
        private List<Domain.Helpers.LocalLogEntry> outDeviceLogs;
        private List<Domain.Helpers.LocalLogEntry> allLogs;
        /// <summary>
        /// Replaced with a fresh object at the start of every GetLogs call, so each caller gets its
        /// own result.
        /// </summary>
        private DeviceLogsResultDTO deviceLogsResultObject;

        /// <summary>
        /// Setup logmanager
        /// </summary>
        /// <seealso cref="Logmanager"/>
        /// <param name="deviceDatabaseManagerContext"></param>
        /// <param name="databaseManagerContext"></param>
        /// <param name="terminalConnectionContext"></param>
        /// <param name="logHelperContext"></param>
        public LogManager(IDeviceDatabaseManager deviceDatabaseManagerContext, IDatabaseManager databaseManagerContext,
            ITerminalConnection terminalConnectionContext, ILogHelper logHelperContext)
        {
            deviceDatabaseManager = deviceDatabaseManagerContext;
            _database = databaseManagerContext;
            terminalConnection = terminalConnectionContext;
            logHelper = logHelperContext;
            // Starting with empty lists lets CreateNewTimeLogRecord filter these fields even
            // before any in/out poll has filled them.
            inDeviceLogs = new List<Domain.Helpers.LocalLogEntry>();
            outDeviceLogs = new List<Domain.Helpers.LocalLogEntry>();
            allLogs = new List<Domain.Helpers.LocalLogEntry>();
        }

        /// <summary>
        /// Create proxy that is used to pull logs off the device
        /// </summary>
        /// <param name="connectionDetails"></param>
        /// <returns>ILogProxy</returns>
        public ILogProxy CreateLogProxy(Terminal connectionDetails)
        {
            // Any failure, the terminal library's MaciException or anything else, ends in a null
            // return, which EstablishTerminalConnection treats as a failed connection.
            try
            {
                return terminalConnection.CreateLogProxy(connectionDetails);
            }
            catch (MaciException)
            {
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Whenever a complete time-in or time-out is required, the process must be 
        /// obtained from multiple devices.  This single method call will do all that
        /// required logic, and fetch a list of never-before pulled logs.
        /// </summary>
        /// <seealso cref="DeviceLogsResultDTO"/>
        /// <seealso cref="Device"/>
        /// <param name="device"></param>
        /// <returns name="DeviceLogsResultDTO"></returns>
        public DeviceLogsResultDTO GetLogs(SubDeviceModel device)
        {
            try
            {
                // Starts as unreachable with null Logs, so a failed connection or an exception
                // returns exactly that pair; callers check both fields.
                deviceLogsResultObject = new DeviceLogsResultDTO { DeviceReached = false, Logs = null };

                if (EstablishTerminalConnection(device))
                {
                    // Uses the proxy just stored by EstablishTerminalConnection, so the logs come
                    // from this device only.
                    deviceLogsResultObject.Logs = logHelper.RetrieveLogs(Domain.Constants.DEFAULT_FILTER, device.subdevice_id, m_maciLogProxy);
                    // Set only after retrieval returns, so an exception inside RetrieveLogs leaves
                    // DeviceReached false even though the connection itself worked.
                    deviceLogsResultObject.DeviceReached = true;
                }
            }
            catch (Exception e)
            {
            }

            return deviceLogsResultObject;
        }

        /// <summary>
        /// Establish connection with the device
        /// </summary>
        /// <seealso cref="Device"/>
        /// <param name="device"></param>
        /// <returns>bool</returns>
        public bool EstablishTerminalConnection(SubDeviceModel device)
        {
            try
            {
                // The port number is passed as text because ConnectionDTO carries it as a string.
                ConnectionDTO connection = new ConnectionDTO
                {
                    NetworkAddress = device.IPAddress,
                    NetworkPort = device.PortNumber.ToString()
                };
                connectionDetails = terminalConnection.ConnectToTerminal(connection);

                // A null terminal means the connection failed; the method then returns false
                // without touching the stored proxy.
                if (connectionDetails != null)
                {
                    this.m_maciLogProxy = CreateLogProxy(connectionDetails);
                    // Success needs both a terminal and a log proxy; the proxy field then points
                    // at this device until the next call.
                    return this.m_maciLogProxy != null;
                }
            }
            catch (Exception e)
            {
            }

            return false;
        }

        /// <summary>
        /// Clears all logs off all devices if required
        /// </summary>
        /// <returns name="bool">True if no error</returns>
        public async Task<bool> DeleteAllLogs()
        {
            try
            {
                // Sub-devices are loaded with false and then narrowed to is_active in memory; each
                // one is connected in turn and cleared through the shared proxy field, and
                // unreachable ones are skipped.
                foreach (SubDeviceModel device in (await _database.GetSubDevices(false)).Where(x => x.is_active == true).ToList())
                {
                    if (EstablishTerminalConnection(device))
                    {
                        logHelper.ClearLogs(m_maciLogProxy);
                    }
                }

                Domain.Constants.log.Info("Deleted all logs");

                // True even when some devices could not be reached; only an exception gives false.
                return true;
            }
            catch (MaciException maciFail)
            {
                Domain.Constants.log.Error("Exception in Maci process: " + maciFail.Message);
                return false;
            }
            catch (Exception e)
            {
                Domain.Constants.log.Error("Generic exception when deleting logs->" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes logs from selected devices
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public bool DeleteDeviceLogs(List<SubDeviceModel> devices)
        {
            // Turns false for each unreachable device while the loop carries on, e.g. with three
            // devices and the second offline, the first and third are cleared and false is
            // returned.
            bool result = true;

            try
            {
                foreach (SubDeviceModel device in devices)
                {
                    if (EstablishTerminalConnection(device))
                    {
                        logHelper.ClearLogs(m_maciLogProxy);
                    }
                    else
                    {
                        result = false;
                    }
                }

                return result;
            }
            catch (Exception e)
            {
            }

            // Reached only after an exception, which stops clearing the remaining devices.
            return false;
        }

        /// <summary>
        /// Retrieves new logs from all top level devices
        /// </summary>
        public async Task<bool> PollDevices()
        {
            // A failing group sets this to false but later groups still run; an exception instead
            // returns false at once and skips the remaining groups.
            bool result = true;
            try
            {
                #region Enrolment Device Polling
                // One query for active sub-devices feeds all three groups below.
                List<SubDeviceModel> devices = await _database.GetSubDevices(true);

                // Devices with direction_id 3 are handed to ProcessEnrolmentLogs; Where never
                // yields null, so the checks below come down to the count.
                List<SubDeviceModel> enrolmentDevices = devices.Where(x => x.direction_id == 3).ToList();

                if (enrolmentDevices != null && enrolmentDevices.Count > 0)
                {
                    if (!await ProcessEnrolmentLogs(enrolmentDevices))
                    {
                        result = false;
                    }
                }
                #endregion
                #region In and Out Device logs
                List<SubDeviceModel> inDevices = devices.Where(x => x.direction_id == 1).ToList();
                List<SubDeviceModel> outDevices = devices.Where(x => x.direction_id == 2).ToList();

                // Runs when either list has devices; the empty one simply contributes no logs.
                if ((inDevices != null && inDevices.Count > 0) || (outDevices != null && outDevices.Count > 0))
                {
                    if (!await ProcessInAndOutDeviceLogs(inDevices, outDevices))
                    {
                        result = false;
                    }
                }
                #endregion
                #region Single Functioning in and Out Device
                // Devices with direction_id 4 act as both sign-in and sign-out points and take the
                // single-device path.
                List<SubDeviceModel> singleInOutDevices = devices.Where(x => x.direction_id == 4).ToList();

                if (singleInOutDevices != null && singleInOutDevices.Count > 0)
                {
                    if (!await ProcessSingleInOutDeviceLogs(singleInOutDevices))
                    {
                        result = false;
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                return false;
            }
            return result;
        }

        /// <summary>
        /// Processes template used on only one devices holding template from all devices.
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public async Task<bool> ProcessEnrolmentLogs(List<SubDeviceModel> devices)
        {
            // Logs from every enrolment device are merged before filtering.
            List<Domain.Helpers.LocalLogEntry> logs = new List<Domain.Helpers.LocalLogEntry>();
            try
            {
                foreach (SubDeviceModel device in devices)
                {
                    // Unreachable devices return null Logs and are skipped, so one offline device
                    // does not stop the others.
                    DeviceLogsResultDTO result = GetLogs(device);

                    if (result != null && result.Logs != null && result.Logs.Count > 0)
                    {
                        logs.AddRange(result.Logs);
                    }
                }

                // Only passing user-modification events matter here; when there are none the
                // method returns true and leaves the terminal logs in place.
                List<Domain.Helpers.LocalLogEntry> modificationLogs = logs.Where(x => x.Action == "LOG_ACTION_USER_MODIFICATION_COMPLETED" && x.Status == "ACTION_PASS").ToList();

                if (modificationLogs.Count() > 0)
                {
                    // Terminal logs are cleared only after the tokens are saved, so a failed save
                    // leaves the logs on the devices for the next poll; the result of the clearing
                    // itself is not checked.
                    if (await SaveUserTokens(modificationLogs))
                    {
                        DeleteDeviceLogs(devices);

                        return true;
                    }
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
            }
            return false;
        }

        /// <summary>
        /// Processes a site that only has one device used for both departure and arrival
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public async Task<bool> ProcessSingleInOutDeviceLogs(List<SubDeviceModel> devices)
        {
            // New rows collected in memory and inserted together at the end.
            List<TimeLogsModel> timelogs = new List<TimeLogsModel>();
            try
            {
                List<Domain.Helpers.LocalLogEntry> logs = new List<Domain.Helpers.LocalLogEntry>();

                // The awaited result is discarded; later lines read DEVICE_DETAILS directly for
                // location and device ids.
                if (Domain.Constants.DEVICE_DETAILS == null)
                {
                    await _database.GetDeviceModel();
                }

                foreach (SubDeviceModel device in devices)
                {
                    // Unlike the in/out path, an unreachable device contributes no logs and
                    // processing still goes ahead with the others.
                    List<Domain.Helpers.LocalLogEntry> entries = GetLogs(device).Logs;

                    if (entries != null)
                    {
                        logs.AddRange(entries);
                    }
                }

                // Enrolment events in these logs are saved as tokens first; a failure stops
                // processing before any time log changes.
                if (!await UpdateUserTokens(logs))
                {
                    return false;
                }

                // Taps that close an open database session are applied there and removed from
                // logs; a null return makes the Where below throw, so the method ends with false.
                logs = await ProcessExistingDBTimeLogs(logs);

                // Sessions already in the database for this location, used to decide whether a tap
                // is a sign-off.
                List<TimeLogsModel> signInData = await RetrievePreviousSignIn(Domain.Constants.DEVICE_DETAILS.location_id);

                // Each handled entry is removed from logs in both branches, so the first pass of
                // this loop handles every passing control tap regardless of which device recorded
                // it, and later passes find none.
                foreach (SubDeviceModel device in devices)
                {
                    foreach (Domain.Helpers.LocalLogEntry logEntry in logs.Where(x => x.Action == "LOG_ACTION_USER_CONTROL_SUCCESSFUL" && x.Status == "ACTION_PASS").OrderBy(x => x.Date))
                    {
                        // A non-numeric UserId throws and the whole run ends with false, leaving
                        // the terminal logs untouched.
                        int userId = int.Parse(logEntry.UserId);

                        // An open database session that started before this tap makes the tap a
                        // sign-off, e.g. user 7 open at 08:00 and a tap at 17:00 closes that row
                        // at 17:00.
                        List<TimeLogsModel> existingTimeLogs = signInData.Where(x => x.user_id == userId && DateTime.Parse(x.login_date) < DateTime.Parse(logEntry.Date) && x.logoff_date == null).ToList();

                        if (existingTimeLogs.Count > 0)
                        {
                            await UpdateExistingRecord(signInData, userId, logEntry);

                            // Reloaded after each update so the session just closed no longer
                            // counts as open for later taps.
                            signInData = await RetrievePreviousSignIn(Domain.Constants.DEVICE_DETAILS.location_id);

                            logs = logs.Where(x => x != logEntry).ToList();
                        }
                        else
                        {
                            // Without an open database session the in-memory list toggles, e.g.
                            // taps at 08:00 and 12:00 for user 9 give one row 08:00 to 12:00, and
                            // a tap at 13:00 opens a new row.
                            timelogs = CreateUpdateExistingTimelogs(timelogs, userId, logEntry);

                            logs = logs.Where(x => x != logEntry).ToList();
                        }
                    }
                }

                // The terminals are cleared only after every row is inserted; the result of
                // clearing becomes the method's result.
                if (await CreateNewTimelogs(timelogs))
                {
                    return DeleteDeviceLogs(devices);
                }
            }
            catch (Exception e)
            {
            }

            return false;
        }

        /// <summary>
        /// Retrieve all the new logs from available devices
        /// </summary>
        public InOutDeviceLogsDTO GetInOutDeviceLogs(List<SubDeviceModel> inDevices, List<SubDeviceModel> outDevices)
        {
            // AllDevicesPolled starts true and turns false when any device is unreachable, while
            // logs from the reachable ones are still collected; AllLogs holds the entries of both
            // directions.
            try
            {
                InOutDeviceLogsDTO result = new InOutDeviceLogsDTO
                {
                    InDeviceLogs = new List<Domain.Helpers.LocalLogEntry>(),
                    OutDeviceLogs = new List<Domain.Helpers.LocalLogEntry>(),
                    AllLogs = new List<Domain.Helpers.LocalLogEntry>(),
                    AllDevicesPolled = true
                };

                foreach (SubDeviceModel device in inDevices)
                {
                    // GetLogs always returns a result object, so only its fields need checking.
                    DeviceLogsResultDTO logsResultObject = GetLogs(device);

                    if (!logsResultObject.DeviceReached)
                    {
                        result.AllDevicesPolled = false;
                    }
                    if (logsResultObject.Logs != null)
                    {
                        result.InDeviceLogs.AddRange(logsResultObject.Logs);
                        result.AllLogs.AddRange(logsResultObject.Logs);
                    }
                }

                foreach (SubDeviceModel device in outDevices)
                {
                    DeviceLogsResultDTO logsResultObject = GetLogs(device);

                    if (!logsResultObject.DeviceReached)
                    {
                        result.AllDevicesPolled = false;
                    }
                    if (logsResultObject.Logs != null)
                    {
                        result.OutDeviceLogs.AddRange(logsResultObject.Logs);
                        result.AllLogs.AddRange(logsResultObject.Logs);
                    }
                }

                return result;
            }
            catch (Exception e)
            {
            }
            // A null result makes the caller's field assignments throw, which that caller turns
            // into false.
            return null;
        }

        /// <summary>
        /// Pairs in-device control taps with out-device taps into time log rows, closes open
        /// database sessions and saves the result, but only when every in and out device was
        /// reached.
        /// </summary>
        public async Task<bool> ProcessInAndOutDeviceLogs(List<SubDeviceModel> inDevices, List<SubDeviceModel> outDevices)
        {
            List<TimeLogsModel> timelogs = new List<TimeLogsModel>();
            try
            {
                if (Domain.Constants.DEVICE_DETAILS == null)
                {
                    await _database.GetDeviceModel();
                }

                InOutDeviceLogsDTO inAndOutLogs = GetInOutDeviceLogs(inDevices, outDevices);
                // Copied into fields because CreateNewTimeLogRecord reads and consumes them while
                // the loop below runs.
                outDeviceLogs = inAndOutLogs.OutDeviceLogs;
                inDeviceLogs = inAndOutLogs.InDeviceLogs;
                allLogs = inAndOutLogs.AllLogs;

                //Begin processing timelogs
                if (inAndOutLogs.AllDevicesPolled)
                {
                    // Tokens are saved from the logs of both directions before any time log work.
                    if (!await UpdateUserTokens(allLogs))
                    {
                        return false;
                    }

                    // Out taps that close an open database session are applied and dropped from
                    // outDeviceLogs, so they are neither paired again nor turned into zero-length
                    // rows.
                    outDeviceLogs = await ProcessExistingDBTimeLogs(outDeviceLogs);

                    //Sort
                    List<Domain.Helpers.LocalLogEntry> logs = inDeviceLogs.Where(x => x.Action == "LOG_ACTION_USER_CONTROL_SUCCESSFUL" && x.Status == "ACTION_PASS").OrderBy(x => x.Date).ToList();

                    //Log on and/or off for those that have not signed out
                    foreach (Domain.Helpers.LocalLogEntry logEntry in logs)
                    {

                        //check if the user has no logoff already
                        List<TimeLogsModel> existingTimeLogs = await RetrievePreviousSignInForUser(Domain.Constants.DEVICE_DETAILS.location_id, int.Parse(logEntry.UserId));
                        // Rows this run has already created for the user, ordered newest login
                        // first by the date text; together with the database lookup this picks one
                        // of three cases: no record anywhere, an open database session, or an
                        // earlier row from this run. A null database result makes the Count check
                        // throw and the method return false.
                        List<TimeLogsModel> existingUserRecordsInList = timelogs.Where(x => x.user_id == int.Parse(logEntry.UserId)).OrderByDescending(x => x.login_date).ToList();
                        //check if the user has any logs currently in db
                        if (existingUserRecordsInList.Count == 0 && existingTimeLogs.Count == 0)
                        {
                            //Add a new record that only has a login
                            timelogs = CreateNewTimeLogRecord(logEntry, timelogs);
                            // CreateNewTimeLogRecord returns null on any exception, and the run
                            // then stops without saving anything.
                            if (timelogs == null)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            //user has a prior record that never signed off
                            if (existingTimeLogs.Count > 0)
                            {
                                // When the open session began before this tap, it is closed as
                                // zero length and the tap starts a new row, e.g. open at 07:00 and
                                // tap at 08:00 give 07:00 to 07:00 in the database plus a new
                                // 08:00 row paired with the next later out tap; otherwise the tap
                                // becomes a zero-length row.
                                DateTime sessionDateTime = DateTime.Parse(existingTimeLogs[0].login_date);
                                if (sessionDateTime < DateTime.Parse(logEntry.Date))
                                {
                                    //Prior sign on older than double tap on device so make 0 hour 
                                    TimeLogsModel model = existingTimeLogs[0];
                                    model.logoff_date = model.login_date;

                                    // The update is written straight away, so it stays even if a
                                    // later step fails and the new rows are never inserted.
                                    if (!await _database.UpdateTimeLog(model, false))
                                    {
                                        return false;
                                    }

                                    timelogs = CreateNewTimeLogRecord(logEntry, timelogs);
                                    if (timelogs == null)
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    //double tap on device create 0 hour timelog
                                    timelogs.Add(Create0HourTimelogEntry(logEntry.Date, int.Parse(logEntry.UserId)));
                                }
                            }
                            //If there are previous logs within this list that matches the logEntry then
                            else if (existingUserRecordsInList.Count > 0)
                            {
                                // A closed row from this run whose range contains the tap is
                                // split, e.g. row 08:00 to 17:00 and tap at 09:00 give rows 08:00
                                // to 08:00 and 09:00 to 17:00; a tap outside the range starts a
                                // new record.
                                if (existingUserRecordsInList[0].logoff_date != null) //existing logoff date
                                {
                                    DateTime existingLogoffDate = DateTime.Parse(existingUserRecordsInList[0].logoff_date);
                                    DateTime entryDate = DateTime.Parse(logEntry.Date);
                                    DateTime existingLoginDate = DateTime.Parse(existingUserRecordsInList[0].login_date);
                                    //logEntry is less than the existing logoff date
                                    if (existingLogoffDate > entryDate && entryDate > existingLoginDate)
                                    {
                                        // Found by reference, so the row changed is the same
                                        // object that sits in timelogs.
                                        int index = timelogs.FindIndex(x => x == existingUserRecordsInList[0]);
                                        //create 0 hour record
                                        timelogs.Add(Create0HourTimelogEntry(existingUserRecordsInList[0].login_date, existingUserRecordsInList[0].user_id));
                                        //change existing login date    
                                        timelogs[index].login_date = logEntry.Date;
                                        // Only the inDeviceLogs field changes; the loop walks its
                                        // own filtered copy, so iteration is unaffected.
                                        inDeviceLogs = inDeviceLogs.Where(x => x != logEntry).ToList();
                                    }
                                    //logEntry is more than the existing logoff date
                                    else
                                    {
                                        timelogs = CreateNewTimeLogRecord(logEntry, timelogs);
                                        if (timelogs == null)
                                        {
                                            return false;
                                        }
                                    }
                                }
                                // None of the branches above clears logoff_date, so at most one of
                                // these two blocks runs for an entry.
                                if (existingUserRecordsInList[0].logoff_date == null) //no existing logoff date
                                {
                                    // An open row that began before the tap keeps its place but
                                    // now starts at the tap, and its old login becomes a
                                    // zero-length row; a tap earlier than the open row becomes a
                                    // zero-length row itself.
                                    if (DateTime.Parse(existingUserRecordsInList[0].login_date) < DateTime.Parse(logEntry.Date))
                                    {
                                        int index = timelogs.FindIndex(x => x == existingUserRecordsInList[0]);
                                        timelogs.Add(Create0HourTimelogEntry(existingUserRecordsInList[0].login_date, existingUserRecordsInList[0].user_id));
                                        timelogs[index].login_date = logEntry.Date;
                                    }
                                    else
                                    {
                                        timelogs.Add(Create0HourTimelogEntry(logEntry.Date, int.Parse(logEntry.UserId)));
                                    }
                                    inDeviceLogs = inDeviceLogs.Where(x => x != logEntry).ToList();
                                }
                            }
                        }
                    }

                    //Log off user that did not sign on
                    timelogs = ProcessNonMatchingOutLogs(outDeviceLogs, timelogs);

                    //Save logs
                    if (timelogs != null && await CreateNewTimelogs(timelogs))
                    {
                        // Both groups are cleared even if the first fails, and true needs both to
                        // succeed.
                        bool inDevicesDeleted = DeleteDeviceLogs(inDevices);
                        bool outDevicesDeleted = DeleteDeviceLogs(outDevices);

                        if (inDevicesDeleted && outDevicesDeleted)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }
            // Reached when a device was unreachable or when saving or clearing failed; in both
            // cases the terminal logs that were not cleared remain.
            return false;
        }

        /// <summary>
        /// Create a new sign-in timelog entry
        /// </summary>
        /// <param name="logEntry"></param>
        /// <param name="timelogs"></param>
        /// <returns></returns>
        public List<TimeLogsModel> CreateNewTimeLogRecord(Domain.Helpers.LocalLogEntry logEntry, List<TimeLogsModel> timelogs)
        {
            try
            {
                // Opens a row at the tap time; the logoff is filled below only if a matching out
                // tap exists.
                TimeLogsModel tlog = new TimeLogsModel
                {
                    is_login_manual_entry = true,
                    location_id = Domain.Constants.DEVICE_DETAILS.location_id,
                    login_date = logEntry.Date,
                    visit_type_id = Domain.Constants.visit_type_id,
                    supplier_id = Domain.Constants.supplier_id,
                    user_id = int.Parse(logEntry.UserId),
                    user_type_id = Domain.Constants.user_type_id,
                    login_device_id = Domain.Constants.DEVICE_DETAILS.device_id,
                    trade_id = Domain.Constants.trade_id,
                    location_wbs_id = 0
                };

                // Removal is by reference, so the tap is not handled again by code that reads
                // inDeviceLogs later.
                inDeviceLogs = inDeviceLogs.Where(x => x != logEntry).ToList();

                //Check if a logoff is available
                List<Domain.Helpers.LocalLogEntry> matchingOutRecord = outDeviceLogs.Where(x => x.UserId == logEntry.UserId && DateTime.Parse(x.Date) > DateTime.Parse(logEntry.Date)).OrderBy(x => x.Date).ToList();
                if (matchingOutRecord != null && matchingOutRecord.Count > 0)
                {
                    tlog.logoff_date = matchingOutRecord[0].Date;
                    // Removing the used out tap keeps it from closing another row or becoming a
                    // zero-length row in ProcessNonMatchingOutLogs.
                    outDeviceLogs = outDeviceLogs.Where(x => x != matchingOutRecord[0]).ToList();
                }

                // The passed list is changed in place and the same reference is returned.
                timelogs.Add(tlog);

                return timelogs;
            }
            catch (Exception e)
            {
            }
            // Any exception, such as a non-numeric UserId or an unparsable date, gives null, which
            // callers treat as failure.
            return null;
        }

        /// <summary>
        /// Closes open database sessions at this location for passing control taps that come after
        /// the session's login, and returns the input logs without those taps.
        /// </summary>
        public async Task<List<Domain.Helpers.LocalLogEntry>> ProcessExistingDBTimeLogs(List<Domain.Helpers.LocalLogEntry> logs)
        {
            try
            {
                //Find user currently signed in
                List<TimeLogsModel> signInData = await RetrievePreviousSignIn(Domain.Constants.DEVICE_DETAILS.location_id);
                // Only passing control taps are checked, in order of their date text; all other
                // entries pass through in the returned list.
                List<Domain.Helpers.LocalLogEntry> currentLogs = logs.Where(x => x.Action == "LOG_ACTION_USER_CONTROL_SUCCESSFUL" && x.Status == "ACTION_PASS").OrderBy(x => x.Date).ToList();
                //Update those signed in before the entry
                if (signInData != null && signInData.Count > 0)
                {
                    foreach (Domain.Helpers.LocalLogEntry logEntry in currentLogs)
                    {
                        // UpdateExistingRecord sets logoff_date on the object inside signInData,
                        // so a later tap by the same user no longer finds that session open,
                        // without a reload.
                        List<TimeLogsModel> existingTimeLogs = signInData.Where(x => x.user_id == int.Parse(logEntry.UserId) && DateTime.Parse(x.login_date) < DateTime.Parse(logEntry.Date) && x.logoff_date == null).ToList();
                        if (existingTimeLogs != null && existingTimeLogs.Count > 0)
                        {
                            // A tap is removed only when the database update succeeded; otherwise
                            // it stays and is paired like any other tap.
                            bool success = await UpdateExistingRecord(signInData, int.Parse(logEntry.UserId), logEntry);
                            if (success)
                            {
                                logs = logs.Where(x => x != logEntry).ToList();
                            }
                        }
                    }
                }

                // With no open sessions, or when retrieval gave null, the input list comes back
                // unchanged.
                return logs;
            }
            catch (Exception e)
            {
                Domain.Constants.log.Error("Error when updating existing timelogs->" + e.Message);
            }
            // Null after an exception, which is logged; callers then fail on their next use of the
            // list.
            return null;
        }

        /// <summary>
        /// Logs off the user if one of their sign-ins is not found back in the device
        /// </summary>
        /// <param name="outDeviceLogs"></param>
        /// <param name="timelogs"></param>
        /// <returns></returns>
        public List<TimeLogsModel> ProcessNonMatchingOutLogs(List<Domain.Helpers.LocalLogEntry> outDeviceLogs, List<TimeLogsModel> timelogs)
        {
            try
            {
                // A null or empty list leaves timelogs unchanged; otherwise each remaining out tap
                // becomes a zero-length row for its user.
                if (outDeviceLogs != null && outDeviceLogs.Count > 0)
                {
                    foreach (Domain.Helpers.LocalLogEntry log in outDeviceLogs)
                    {
                        timelogs.Add(Create0HourTimelogEntry(log.Date, int.Parse(log.UserId)));
                    }
                }

                return timelogs;
            }
            catch (Exception e)
            {
            }
            // Any exception, such as a non-numeric UserId, gives null.
            return null;
        }

        /// <summary>
        /// Create a 0 hour timelog entry
        /// </summary>
        /// <param name="date"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public TimeLogsModel Create0HourTimelogEntry(string date, int userId)
        {
            // Login and logoff share the same date, giving a zero-duration row; logoff_device_id
            // is left unset and DEVICE_DETAILS must already be loaded.
            return new TimeLogsModel
            {
                is_login_manual_entry = true,
                location_id = Domain.Constants.DEVICE_DETAILS.location_id,
                login_date = date,
                logoff_date = date,
                visit_type_id = Domain.Constants.visit_type_id,
                supplier_id = Domain.Constants.supplier_id,
                user_id = userId,
                user_type_id = Domain.Constants.user_type_id,
                login_device_id = Domain.Constants.DEVICE_DETAILS.device_id,
                trade_id = Domain.Constants.trade_id,
                location_wbs_id = 0
            };
        }

        /// <summary>
        /// Creational logic to manage sign ins and outs and any DB update to timelog data. This check is only triggered
        /// if the user doesn't already exist within the database.
        /// </summary>
        /// <param name="timelogs"></param>
        /// <param name="userId"></param>
        /// <param name="logEntry"></param>
        /// <returns name="List<TimeLogsModel>"></returns>
        public List<TimeLogsModel> CreateUpdateExistingTimelogs(List<TimeLogsModel> timelogs, int userId,
             Domain.Helpers.LocalLogEntry logEntry)
        {
            // Toggles per user within the list: with no open row the tap opens one, otherwise it
            // closes the open row.
            try
            {
                //If user is signing in then create new timelog....
                if (timelogs.Where(x => x.user_id == userId && x.logoff_date == null).ToList().Count == 0)
                {
                    TimeLogsModel newTimelog = new TimeLogsModel
                    {
                        is_login_manual_entry = true,
                        location_id = Domain.Constants.DEVICE_DETAILS.location_id,
                        login_date = logEntry.Date,
                        visit_type_id = Domain.Constants.visit_type_id,
                        supplier_id = Domain.Constants.supplier_id,
                        user_id = userId,
                        user_type_id = Domain.Constants.user_type_id,
                        login_device_id = Domain.Constants.DEVICE_DETAILS.device_id,
                        trade_id = Domain.Constants.trade_id,
                        location_wbs_id = 0
                    };

                    timelogs.Add(newTimelog);
                }
                //If it has already signed in then update the logoff data
                else
                {
                    // An open row is certain here because the check above found at least one; the
                    // first match is closed.
                    int index = timelogs.FindIndex(x => x.user_id == userId && x.logoff_date == null);
                    timelogs[index].logoff_date = logEntry.Date;
                    timelogs[index].logoff_device_id = Domain.Constants.DEVICE_DETAILS.device_id;
                }

                return timelogs;
            }
            catch (Exception e)
            {
            }
            // On an exception the caller replaces its list with this empty one, so rows gathered
            // before the failure are dropped.
            return new List<TimeLogsModel>();
        }

        /// <summary>
        /// True when there are no passing user-modification events; otherwise the result of
        /// SaveUserTokens.
        /// </summary>
        public async Task<bool> UpdateUserTokens(List<Domain.Helpers.LocalLogEntry> logs)
        {
            try
            {
                List<Domain.Helpers.LocalLogEntry> modificationLogs = logs.Where(x => x.Action == "LOG_ACTION_USER_MODIFICATION_COMPLETED" && x.Status == "ACTION_PASS").ToList();

                if (modificationLogs.Count > 0)
                {
                    return await SaveUserTokens(modificationLogs);
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves user tokens for all devices
        /// </summary>
        /// <param name="logs"></param>
        /// <returns>bool</returns>
        public async Task<bool> SaveUserTokens(List<Domain.Helpers.LocalLogEntry> logs)
        {
            try
            {
                //save user token if previously enrolled
                if (Domain.Constants.DEVICE_DETAILS == null)
                {
                    await _database.GetDeviceModel();
                }

                foreach (Domain.Helpers.LocalLogEntry log in logs)
                {
                    // Entries whose sub-device lookup returns null are skipped without failing.
                    SubDeviceModel subDevice = await _database.GetSubDeviceDetail(log.Id);

                    if (subDevice != null)
                    {
                        ConnectionDTO connection = new ConnectionDTO
                        {
                            NetworkAddress = subDevice.IPAddress,
                            NetworkPort = subDevice.PortNumber.ToString()
                        };

                        // Opens the connection used by the GetRecord call that follows, separate
                        // from the log proxy.
                        deviceDatabaseManager.EstablishTerminalConnection(connection);

                        // A null record makes the token construction throw, which stops the
                        // remaining entries and returns false; tokens saved earlier stay saved.
                        DeviceRecordDTO record = deviceDatabaseManager.GetRecord(log.UserId);

                        //save user token to db
                        UserTokenModel newUserToken = new UserTokenModel
                        {
                            user_id = int.Parse(record.Identifier),
                            is_active = 1,
                            enrolled_device_id = Domain.Constants.DEVICE_DETAILS.device_id,
                            token_data = System.Text.Encoding.ASCII.GetBytes(record.FirstFingerURI),
                            revision_no = 0,
                            token_type_id = 55,
                            valid_from = null,
                            valid_to = null
                        };

                        await _database.InsertUpdateUserToken(newUserToken);
                    }
                }

                //Load all active devices
                List<SubDeviceModel> devices = await _database.GetSubDevices(true);

                //Update all active device with all template IDs
                foreach (SubDeviceModel device in devices)
                {
                    ConnectionDTO connection = new ConnectionDTO
                    {
                        NetworkAddress = device.IPAddress,
                        NetworkPort = device.PortNumber.ToString()
                    };

                    await deviceDatabaseManager.UpdateTerminalWithExistingUsers(connection);
                }

                return true;
            }
            catch (Exception e)
            {
                Domain.Constants.log.Error("Exception thrown when saving user tokens->" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Saves existing timelog data
        /// </summary>
        /// <param name="timeLogs"></param>
        /// <returns>bool</returns>
        public async Task<bool> CreateNewTimelogs(List<TimeLogsModel> timeLogs)
        {
            // Inserts one row at a time and stops at the first failed insert; rows already
            // inserted stay, and an empty list gives true.
            try
            {
                foreach (TimeLogsModel log in timeLogs)
                {
                    if (!(await _database.InsertTimeLog(log)))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Domain.Constants.log.Error("Error when adding timelogs->" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Create a logoff timelog
        /// </summary>
        /// <param name="existingTimeLogs"></param>
        /// <param name="userId"></param>
        /// <param name="logEntry"></param>
        /// <returns></returns>
        public async Task<bool> UpdateExistingRecord(List<TimeLogsModel> existingTimeLogs, int userId,
            Domain.Helpers.LocalLogEntry logEntry)
        {
            // FindIndex returns -1 when no open row exists, and indexing with it throws outside
            // the try below, so the exception reaches the caller; callers only call after finding
            // an open row.
            int index = existingTimeLogs.FindIndex(x => x.user_id == userId && x.logoff_date == null);
            TimeLogsModel model = existingTimeLogs[index];
            // The model is changed in place, so the caller's list shows the session as closed even
            // if the database update fails.
            model.logoff_date = logEntry.Date;
            model.logoff_device_id = Domain.Constants.DEVICE_DETAILS.device_id;

            try
            {
                if ((await _database.UpdateTimeLog(model, false)))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Domain.Constants.log.Error("Error when updating existing users face template->" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Null when retrieval throws; the error is logged.
        /// </summary>
        public async Task<List<TimeLogsModel>> RetrievePreviousSignIn(int location_id)
        {
            try
            {
                //Find user currently signed in
                return await _database.GetExistingTimeLogEntries(location_id);
            }
            catch (Exception e)
            {
                Domain.Constants.log.Error("Error retrieving existing entries->" + e.Message);
            }
            return null;
        }

        public async Task<List<TimeLogsModel>> RetrievePreviousSignInForUser(int location_id, int user_id)
        {
            try
            {
                // Null when retrieval throws; the error is logged.
                return await _database.GetExistingTimeLogsEntriesForUser(location_id, user_id);
            }
            catch (Exception e)
            {
                Domain.Constants.log.Error("Error retrieving existing entries for user->" + e.Message);
            }
            return null;
        }
    }
}
