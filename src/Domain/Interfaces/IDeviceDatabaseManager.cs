/*
 * Manages user records on a terminal. It connects, reads single records or all of them, and adds
 * or removes records. It also builds records for existing users and pushes them, so that a
 * terminal holds the site's users.
 */
using Domain.DatabaseModels;
using Domain.DTOs;
using Morpho.MorphoAccess.Maci;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Interfaces
{
    public interface IDeviceDatabaseManager
    {
        IDatabaseProxy CreateDatabaseProxy(Terminal terminal);
        Task UpdateDeviceUserIds(List<SubDeviceDetailDTO> devices);
        DeviceRecordDTO GetRecord(string id);
        bool AddRecord(DeviceRecordDTO deviceRecord);
        bool AddMultipleUserRecords(List<DeviceRecordDTO> records);
        bool RemoveRecord(string id);
        Task<bool> UpdateTerminalWithExistingUsers(ConnectionDTO connectionParams);
        /// <summary>
        /// This overload builds records from token data, which carries templates; the next one
        /// builds records from user rows, which carry names only.
        /// </summary>
        List<DeviceRecordDTO> CreateRecordsForUsersWithTemplates(List<DeviceRecordDTO> existingUsers, List<ExistingUserTokenDTO> userTokens);
        List<DeviceRecordDTO> CreateRecordsForUsersWithoutTemplates(List<DeviceRecordDTO> existingUsers, List<UserModel> users);
        bool UpdateTerminal();
        string[] RetrieveAllUserIDs();
        List<DeviceRecordDTO> GetAllUsersOnDevice();
        bool EstablishTerminalConnection(ConnectionDTO connectionParams);
        /// <summary>
        /// DeviceReached separates an unreachable terminal from one that holds no users.
        /// </summary>
        DeviceRecordResultDTO GetAllDeviceUsers(ConnectionDTO connectionParams);
        bool RetrieveUsers(string[] identifiers);
    }
}
