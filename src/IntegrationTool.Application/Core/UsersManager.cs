/*
 * Joins the database and the device for user operations. GetSignedInUsers loads the device model
 * first when none is cached, then reads the signed-in users. AddUserAndGetId inserts a user, links
 * it to a location and, only after both steps succeed, hands the user to the device for enrolment.
 * Failures are logged and reported as null or -1.
 */
using Domain;
using Domain.DatabaseModels;
using Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Application
{
    public class UsersManager : IUsersManager
    {
        private readonly IDatabaseManager _database;
        private readonly IDeviceManagement deviceManager;

        public UsersManager(IDatabaseManager databaseManagerContext, IDeviceManagement deviceManagementContext)
        {
            _database = databaseManagerContext;
            deviceManager = deviceManagementContext;
        }

        public async Task<List<OperativeDetailModel>> GetSignedInUsers()
        {
            try
            {
                if (Constants.DEVICE_DETAILS == null)
                {
                    // Awaited for its effect before querying; its return value is discarded.
                    await _database.GetDeviceModel();
                }
                return await _database.GetSignedInUsers();
            }
            catch (Exception ex)
            {
                Constants.log.Error("GetSignedInUsers() -> Exception thrown when retrieivng signed in users->" + ex.Message);
            }
            return null;
        }

        public async Task<int> AddUserAndGetId(UserModel userModel, int location_id)
        {
            try
            {
                var userId = await _database.AddUserAndGetId(userModel);
                // If the insert gave a negative id, AddUserProject is not called. Either failure
                // removes the user and returns -1.
                if (userId < 0 || !await _database.AddUserProject(userId, location_id))
                {
                    await _database.RemoveUser(userId);
                    return -1;
                }
                // An exception here is logged and -1 is returned, while the user rows already
                // written stay in the database.
                await deviceManager.AddUserForEnrolment(userModel);
                return userId;
            }
            catch(Exception ex)
            {
                Constants.log.Error("AddUserAndGetId() -> exception thrown when adding user->" + ex.Message);
            }
            return -1;
        }
    }
}
