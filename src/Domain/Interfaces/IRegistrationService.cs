/*
 * Checks and performs this PC's registration, and fetches its sync credentials by id.
 */
using Domain.DTOs;

namespace Domain.Interfaces
{
    public interface IRegistrationService
    {
        bool isPCRegistered();
        bool RegisterDevice(string id);
        SyncParamsDTO GetDeviceCredentials(string id);
        string[] GetIdentifier();
    }
}
