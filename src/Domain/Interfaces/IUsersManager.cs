/*
 * Lists signed-in users and adds a user at a location, returning the new id.
 */
using Domain.DatabaseModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Interfaces
{
    public interface IUsersManager
    {
        Task<List<OperativeDetailModel>> GetSignedInUsers();
        Task<int> AddUserAndGetId(UserModel userModel, int location_id);
    }
}
