/*
 * Keeps sub-device records in the database in step with the physical terminals reached at each
 * device's IP address and port. Adding or updating a device runs in a fixed order: ValidateInput,
 * then ValidateIPAddress, then AddUserTemplates to push the existing users onto the terminal, then
 * the anti-passback settings, and the database write comes last. GetDevices joins each stored
 * device with its direction and type names, and UpdateDevices and AddUserForEnrolment loop over
 * that list to reach every terminal. Most methods catch every exception and turn it into null,
 * false or a failure result instead of throwing it.
 */
using System;
using System.Collections.Generic;
using Domain.Interfaces;
using System.Linq;
using System.Threading.Tasks;
using Domain.DTOs;
using Domain.DatabaseModels;

namespace Application
{
    public class DeviceManagement : IDeviceManagement
    {
        /// <summary>
        /// Gives access to stored sub-devices, directions, types and the device model, and every
        /// sub-device read and write goes through it.
        /// </summary>
        private IDatabaseManager _database;
        /// <summary>
        /// Only VerifyIP uses this, to test whether a terminal can be reached.
        /// </summary>
        private ITerminalConnection terminalConnection;
        /// <summary>
        /// Writes configuration values and the clock to a terminal; UpdateAntipassbackValues and
        /// UpdateDevices use it.
        /// </summary>
        private IDeviceConfigurationManager deviceConfigurationManager;
        /// <summary>
        /// Pushes user records and user ids to terminals, given connection parameters built from a
        /// device's IP address and port.
        /// </summary>
        private IDeviceDatabaseManager deviceDatabaseManager;

        /// <summary>
        /// Stores the injected references as given, without null checks, so a missing dependency
        /// only shows when a method uses it, and most methods then report it as a failure.
        /// </summary>
        public DeviceManagement(
            IDatabaseManager databaseManagerContext,
            ITerminalConnection terminalConnectionContext,
            IDeviceConfigurationManager deviceConfigContext,
            IDeviceDatabaseManager deviceDatabaseManagerContext)
        {
            _database = databaseManagerContext;
            terminalConnection = terminalConnectionContext;
            deviceConfigurationManager = deviceConfigContext;
            deviceDatabaseManager = deviceDatabaseManagerContext;
        }

        /// <summary>
        /// Returns null on any error, so callers must tell null apart from an empty list.
        /// </summary>
        public async Task<List<SubDeviceDirectionModel>> GetDirections()
        {
            try
            {
                return await _database.GetDeviceDirections();
            }
            catch (Exception e)
            {

            }

            return null;
        }

        /// <summary>
        /// Follows the same pattern: the stored type list, or null on any error.
        /// </summary>
        public async Task<List<SubDeviceTypeModel>> GetDeviceTypes()
        {
            try
            {
                return await _database.GetSubDeviceTypes();
            }
            catch (Exception e)
            {

            }

            return null;
        }

        /// <summary>
        /// Makes two extra lookups per device to fill in the direction and type names. A missing
        /// direction or type gives a null name rather than a failure, and status is left null. The
        /// method returns an empty list when the database returns null, and null only when an
        /// exception is thrown.
        /// </summary>
        public async Task<List<SubDeviceDetailDTO>> GetDevices()
        {
            List<SubDeviceDetailDTO> result = new List<SubDeviceDetailDTO>();

            try
            {
                var devices = await _database.GetSubDevices(false);

                if (devices != null)
                {
                    foreach (var device in devices)
                    {
                        var deviceDirection = await _database.GetDeviceDirection(device.direction_id);
                        var deviceType = await _database.GetDeviceType(device.subdevice_type_id);

                        SubDeviceDetailDTO subDevice = new SubDeviceDetailDTO()
                        {
                            subdevice_id = device.subdevice_id,
                            subdevice_name = device.subdevice_name,
                            subdevice_description = device.subdevice_description,
                            direction_id = device.direction_id,
                            direction = deviceDirection?.direction,
                            subdevice_type_id = device.subdevice_type_id,
                            subdevice_type = deviceType?.subdevice_type,
                            is_active = device.is_active,
                            IPAddress = device.IPAddress,
                            PortNumber = device.PortNumber,
                            status = null,
                            device_id = device.device_id,
                            pin = device.pin,
                            enable_antipassback = device.enable_antipassback,
                            antipassback_time = device.antipassback_time
                        };

                        result.Add(subDevice);
                    }
                }

                return result;
            }
            catch (Exception e)
            {

            }

            return null;
        }

        /// <summary>
        /// Every check that fails returns before any database write, so a rejected device leaves no
        /// partial record. Pushing users onto the terminal comes before the insert, so the terminal
        /// must answer before the device is saved.
        /// </summary>
        public async Task<DeviceResultDTO> AddDevice(SubDeviceModel device)
        {
            DeviceResultDTO result = new DeviceResultDTO()
            {
                Success = false,
                Message = "Unknown error"
            };

            try
            {
                var validInput = await ValidateInput(device);
                if (!validInput.Success)
                {
                    return validInput;
                }

                // Here we check that the device being added has a unique IP address
                if (!(await ValidateIPAddress(device, true)))
                {
                    result.Success = false;
                    result.Message = "A device already exists with this IP address";

                    return result;
                }

                var addedDeviceUsers = await AddUserTemplates(device);
                if (!addedDeviceUsers)
                {
                    result.Success = false;
                    result.Message = "Failed when updating the device users on the device";

                    return result;
                }

                // Fetching the internal device ID
                var deviceInfo = await _database.GetDeviceModel();
                // Overwrites any device_id the caller sent with the one from the stored device
                // model. If that model is null, the exception is caught and the result keeps its
                // "Unknown error" message.
                device.device_id = deviceInfo.device_id;

                // This call swallows its own errors, so a terminal that rejects the settings does
                // not stop the insert.
                UpdateAntipassbackValues(device); // updating the antipass back configurations

                // Success reflects only whether the database insert worked.
                result.Success = await _database.AddSubDevice(device);
                return result;
            }
            catch (Exception e)
            {
                return result;
            }
        }

        /// <summary>
        /// Builds connection parameters from the device's address and its port as a string. It
        /// returns the manager's answer, or false when an exception is thrown.
        /// </summary>
        public async Task<bool> AddUserTemplates(SubDeviceModel deviceDetails)
        {
            try
            {
                ConnectionDTO connectionParams = new ConnectionDTO
                {
                    NetworkAddress = deviceDetails.IPAddress,
                    NetworkPort = deviceDetails.PortNumber.ToString()
                };

                return await deviceDatabaseManager.UpdateTerminalWithExistingUsers(connectionParams);
            }
            catch (Exception e)
            {
                
            }

            return false;
        }

        /// <summary>
        /// Runs the same steps as AddDevice, except that device_id is not refreshed and the
        /// anti-passback push happens only when the caller says it changed.
        /// </summary>
        public async Task<DeviceResultDTO> UpdateDevice(SubDeviceModel device, bool hasAntiPassbackChanged)
        {
            DeviceResultDTO result = new DeviceResultDTO()
            {
                Success = false,
                Message = "Unknown error"
            };

            try
            {
                var validInput = await ValidateInput(device);
                if (!validInput.Success)
                {
                    return validInput;
                }

                // Here we check that an edited/updated device does not share the same IP address with a different device
                if (!(await ValidateIPAddress(device, false)))
                {
                    result.Success = false;
                    result.Message = "A device already exists with this IP address";

                    return result;
                }

                var addedDeviceUsers = await AddUserTemplates(device);
                // A failed user push blocks the update only for an active device; an inactive
                // device whose terminal cannot be reached is still saved.
                if (!addedDeviceUsers && device.is_active)
                {
                    result.Success = false;
                    result.Message = "Failed when updating the device users on the device";

                    return result;
                }

                if(hasAntiPassbackChanged) UpdateAntipassbackValues(device); // updating the antipass back configurations

                result.Success = await _database.UpdateSubDevice(device);
                return result;
            }
            catch (Exception e)
            {

            }

            return result;
        }

        /// <summary>
        /// Removes only the database record and sends nothing to the terminal. It returns false on
        /// any error.
        /// </summary>
        public async Task<bool> RemoveDevice(int subDeviceId)
        {
            try
            {
                return await _database.RemoveSubDevice(subDeviceId);
            }
            catch (Exception e)
            {
                
            }

            return false;
        }

        /// <summary>
        /// Returns false on any exception, and callers then report it with the same duplicate-IP
        /// message as a real clash.
        /// </summary>
        public async Task<bool> ValidateIPAddress(SubDeviceModel device, bool addDevice)
        {
            try
            {
                return await _database.ValidateIPAddress(device, addDevice);
            }
            catch (Exception e)
            {

            }

            return false;
        }

        /// <summary>
        /// The first rule that fails sets the message and no later rules are checked.
        /// </summary>
        public async Task<DeviceResultDTO> ValidateInput(SubDeviceModel device)
        {
            DeviceResultDTO result = new DeviceResultDTO()
            {
                Success = true
            };

            // These lookups run outside the try block, so a database error here, or a null list
            // reaching Where, reaches the caller. AddDevice and UpdateDevice catch it.
            List<SubDeviceDirectionModel> deviceDirections = await _database.GetDeviceDirections();
            List<SubDeviceTypeModel> deviceTypes = await _database.GetSubDeviceTypes();
            // The device must reference an existing direction id and type id; an empty filtered
            // list means the id is unknown.
            List<SubDeviceDirectionModel> filteredDirection = deviceDirections.Where(x => x.direction_id == device.direction_id).ToList();
            List<SubDeviceTypeModel> filteredTypes = deviceTypes.Where(x => x.subdevicetype_id == device.subdevice_type_id).ToList();

            try
            {
                if (device.subdevice_name == null)
                {
                    result.Success = false;
                    result.Message = "Device name cannot be empty";
                }
                else if (device.subdevice_name.Length < 1 || device.subdevice_name.Length > 50)
                {
                    result.Success = false;
                    result.Message = "Device name must be between 1-50 characters";
                }
                else if (filteredTypes.Count < 1)
                {
                    result.Success = false;
                    result.Message = "Please enter a valid device type";
                }
                else if (filteredDirection.Count < 1)
                {
                    result.Success = false;
                    result.Message = "Please enter a valid device direction";
                }
                else if(device.IPAddress == null || device.IPAddress == "")
                {
                    result.Success = false;
                    result.Message = "Please enter a valid IP Address";
                }
                else if (device.antipassback_time < 1 || device.antipassback_time > 300)
                {
                    result.Success = false;
                    result.Message = "Please enter a valid timed antipassback value between 1-300";
                }
                else if (device.subdevice_description != null && device.subdevice_description.Length > 200)
                {
                    result.Success = false;
                    result.Message = "Device description must be between 0-200 characters";
                }

            }
            catch (Exception e)
            {
            }

            return result;
        }

        /// <summary>
        /// Used to verify an ip address.
        /// </summary>
        /// <param name="connectionDetails">Connection IP and port</param>
        /// <returns>Returns a DTO containing information about the connection</returns>
        public IPVerificationDTO VerifyIP(ConnectionDTO connectionDetails)
        {
            IPVerificationDTO verification = new IPVerificationDTO();

            try
            {
                // A null result from ConnectToTerminal means the terminal did not answer; the
                // static Equals call handles the null comparison.
                if (Equals(terminalConnection.ConnectToTerminal(connectionDetails), null))
                {
                    verification.Success = false;
                    verification.Message = "Device cannot be reached. Please ensure device is powered on and connected via ethernet";
                    return verification;
                }

                verification.Success = true;
                verification.Message = "Successfully connected";
                return verification;
            }
            catch (Exception e)
            {
                verification.Success = false;
                verification.Message = "Unknown Error when connecting to the device";
                return verification;
            }
        }

        /// <summary>
        /// Accepts a device and updates the anti-passback configurations
        /// </summary>
        /// <param name="device">Details of the device</param>
        public void UpdateAntipassbackValues(SubDeviceModel device)
        {
            try
            {
                List<ConfigurationValuesDTO> configurationValuesDTO = new List<ConfigurationValuesDTO>
                {
                    new ConfigurationValuesDTO()
                    {
                        ConfigParameter = "ucc.enable_timed_anti_passback",
                        Value = MapConfigurationValue(device.enable_antipassback).ToString()
                    },
                    new ConfigurationValuesDTO()
                    {
                        ConfigParameter = "auth_param.timed_anti_passback_same_user_timeout",
                        Value = device.antipassback_time.ToString()
                    }
                };

                ConnectionDTO connectionParams = new ConnectionDTO
                {
                    NetworkAddress = device.IPAddress,
                    NetworkPort = device.PortNumber.ToString()
                };

                deviceConfigurationManager.UpdateConfigurationValues(connectionParams, configurationValuesDTO);
                // The clock is set after the configuration on every anti-passback push.
                deviceConfigurationManager.SetDateTime(connectionParams);
            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// Used to update devices configurations. Uses the database stored sub device information to update each device.
        /// </summary>
        /// <returns>Returns true if all update operations were successfull</returns>
        public async Task<bool> UpdateDevices()
        {
            try
            {
                var devices = await GetDevices();
                // User ids are updated across the whole device list before any terminal receives
                // users.
                await deviceDatabaseManager.UpdateDeviceUserIds(devices);

                foreach (var device in devices)
                {
                    ConnectionDTO connectionParams = new ConnectionDTO
                    {
                        NetworkAddress = device.IPAddress,
                        NetworkPort = device.PortNumber.ToString()
                    };

                    // Each device gets the existing users and then a clock update, one after the
                    // other in list order.
                    await deviceDatabaseManager.UpdateTerminalWithExistingUsers(connectionParams);
                    deviceConfigurationManager.SetDateTime(connectionParams);
                }

                return true;
            }
            catch (Exception e)
            {
                
            }
    
            return false;
        }

        /// <summary>
        /// A single record, keyed by the user id as a string, is built once and reused for every
        /// device. True is returned when there are no devices or GetDevices returned null.
        /// </summary>
        public async Task<bool> AddUserForEnrolment(UserModel user)
        {
            try 
            {
                var devices = await GetDevices();
                DeviceRecordDTO userTemplateDetails = new DeviceRecordDTO(user.user_id.ToString()) { FirstName = user.first_name, LastName = user.last_name };

                if (devices != null && devices.Count > 0)
                {
                    foreach (var device in devices)
                    {
                        ConnectionDTO connectionParams = new ConnectionDTO()
                        {
                            NetworkAddress = device.IPAddress,
                            NetworkPort = device.PortNumber.ToString()
                        };

                        // The connection is set up first because AddRecord takes no connection
                        // argument and acts on the terminal set up just before it.
                        deviceDatabaseManager.EstablishTerminalConnection(connectionParams);
                        deviceDatabaseManager.AddRecord(userTemplateDetails);
                    }
                }
                return true;
            }
            catch(Exception e)
            {
               
            }

            return false;
        }

        /// <summary>
        /// Turns false into 0 and true into 1, and UpdateAntipassbackValues sends the result as
        /// text.
        /// </summary>
        public int MapConfigurationValue(bool value)
        {
            if (value == false) return 0;
            else return 1;
        }

    }
}
