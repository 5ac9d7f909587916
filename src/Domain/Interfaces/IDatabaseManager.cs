/*
 * Declares the asynchronous contract for reading and writing time logs, devices and sub-devices,
 * their types and directions, users, user projects and user tokens. Every member returns a Task,
 * so callers await each result. The writes report their outcome as a bool, apart from
 * AddUserAndGetId, which yields an int. Several queries are narrowed by a location_id, and one
 * also by a user_id.
 */
using Domain.DatabaseModels;
using Domain.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Interfaces
{
    public interface IDatabaseManager
    {
        Task<bool> InsertTimeLog(TimeLogsModel model);
        Task<bool> UpdateTimeLog(TimeLogsModel model, bool isWBS);
        Task<List<DeviceModel>> GetAllDeviceModels();
        Task<DeviceModel> GetDeviceModel();
        Task<List<TimeLogsModel>> GetExistingTimeLogEntries(int location_id);
        Task<List<TimeLogsModel>> GetExistingTimeLogsEntriesForUser(int location_id, int user_id);
        Task<List<SubDeviceDirectionModel>> GetDeviceDirections();
        Task<List<SubDeviceTypeModel>> GetSubDeviceTypes();
        Task<List<SubDeviceModel>> GetSubDevices(bool filterOnActiveDevices);
        Task<SubDeviceModel> GetSubDeviceDetail(string subdevice_id);
        Task<SubDeviceTypeModel> GetDeviceType(int typeId);
        Task<SubDeviceDirectionModel> GetDeviceDirection(int directionId);
        Task<bool> ValidateIPAddress(SubDeviceModel device, bool addDevice);
        Task<bool> AddSubDevice(SubDeviceModel device);
        Task<bool> UpdateSubDevice(SubDeviceModel device);
        Task<bool> RemoveSubDevice(int subDeviceId);
        Task<List<ExistingUserTokenDTO>> GetExistingUserTokens(int location_id);
        Task<List<UserModel>> GetProjectUsers(int location_id);
        Task<List<OperativeDetailModel>> GetSignedInUsers();
        Task<int> AddUserAndGetId(UserModel userModel);
        Task<bool> AddUserProject(int user_id, int location_id);
        Task<bool> RemoveUser(int user_id);
        Task<List<UserModel>> GetUsersWithTempId();
        /// <summary>
        /// Takes the user id as a string, whereas RemoveUser takes an int.
        /// </summary>
        Task<bool> RemoveTempUserId(string userId);
        Task<bool> InsertUpdateUserToken(UserTokenModel userToken);
    }
}
