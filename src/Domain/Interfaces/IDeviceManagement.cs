/*
 * Manages the site's terminals in the local database: listing directions, types and devices, and
 * adding, updating or removing a device. It also validates input and IP addresses and pushes users
 * and templates to terminals.
 */
using Domain.DatabaseModels;
using Domain.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Interfaces
{
    public interface IDeviceManagement
    {
        Task<List<SubDeviceDirectionModel>> GetDirections();
        Task<List<SubDeviceTypeModel>> GetDeviceTypes();
        Task<List<SubDeviceDetailDTO>> GetDevices();
        Task<DeviceResultDTO> AddDevice(SubDeviceModel device);
        Task<bool> AddUserTemplates(SubDeviceModel deviceDetails);
        /// <summary>
        /// The flag tells the update whether the anti-passback settings changed, so they are sent
        /// only when needed.
        /// </summary>
        Task<DeviceResultDTO> UpdateDevice(SubDeviceModel device, bool hasAntiPassbackChanged);
        Task<bool> RemoveDevice(int subDeviceId);
        Task<bool> ValidateIPAddress(SubDeviceModel device, bool addDevice);
        Task<DeviceResultDTO> ValidateInput(SubDeviceModel device);
        IPVerificationDTO VerifyIP(ConnectionDTO connectionDetails);
        void UpdateAntipassbackValues(SubDeviceModel device);
        Task<bool> UpdateDevices();
        Task<bool> AddUserForEnrolment(UserModel user);
        /// <summary>
        /// Turns a bool setting into the int form used for terminal configuration.
        /// </summary>
        int MapConfigurationValue(bool value);
    }
}
