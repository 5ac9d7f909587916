/*
 * Reads logs off terminals and turns them into time log rows. PollDevices is the entry point. The
 * logs are handled in three groups: enrolment terminals, single terminals that record both in and
 * out, and separate in and out terminals whose logs are read together. From these logs the manager
 * creates new time logs, updates existing ones, handles out-logs that match no sign-in, writes
 * 0-hour entries and saves user tokens. Earlier sign-ins are looked up by location, and optionally
 * by user, so that new logs can be matched to them.
 */
using Domain.DatabaseModels;
using Domain.DTOs;
using Domain.Helpers;
using Morpho.MorphoAccess.Maci;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Interfaces
{
    public interface ILogManager
    {
        ILogProxy CreateLogProxy(Terminal connectionDetails);
        /// <summary>
        /// DeviceReached in the result separates an unreachable terminal from one with no logs.
        /// </summary>
        DeviceLogsResultDTO GetLogs(SubDeviceModel device);
        bool EstablishTerminalConnection(SubDeviceModel device);
        Task<bool> DeleteAllLogs();
        bool DeleteDeviceLogs(List<SubDeviceModel> devices);
        Task<bool> PollDevices();
        Task<bool> ProcessEnrolmentLogs(List<SubDeviceModel> devices);
        Task<bool> ProcessSingleInOutDeviceLogs(List<SubDeviceModel> devices);
        InOutDeviceLogsDTO GetInOutDeviceLogs(List<SubDeviceModel> inDevices, List<SubDeviceModel> outDevices);
        Task<bool> ProcessInAndOutDeviceLogs(List<SubDeviceModel> inDevices, List<SubDeviceModel> outDevices);
        List<TimeLogsModel> CreateNewTimeLogRecord(LocalLogEntry logEntry, List<TimeLogsModel> timelogs);
        Task<List<LocalLogEntry>> ProcessExistingDBTimeLogs(List<LocalLogEntry> logs);
        List<TimeLogsModel> ProcessNonMatchingOutLogs(List<LocalLogEntry> outDeviceLogs, List<TimeLogsModel> timelogs);
        /// <summary>
        /// Builds a time log row for the given user, from a date passed as text.
        /// </summary>
        TimeLogsModel Create0HourTimelogEntry(string date, int userId);
        List<TimeLogsModel> CreateUpdateExistingTimelogs(List<TimeLogsModel> timelogs, int userId, LocalLogEntry logEntry);
        Task<bool> UpdateUserTokens(List<LocalLogEntry> logs);
        Task<bool> SaveUserTokens(List<LocalLogEntry> logs);
        Task<bool> CreateNewTimelogs(List<TimeLogsModel> timeLogs);
        Task<bool> UpdateExistingRecord(List<TimeLogsModel> existingTimeLogs, int userId, LocalLogEntry logEntry);
        Task<List<TimeLogsModel>> RetrievePreviousSignIn(int location_id);
        Task<List<TimeLogsModel>> RetrievePreviousSignInForUser(int location_id, int user_id);
    }
}
