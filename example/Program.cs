/*
 * Runs one full pass of the site workflow from an empty data folder. It points XDG_DATA_HOME at a
 * fresh temporary folder and starts an enrolment terminal, a door terminal and a registration
 * backend. It then builds the services, which share one terminal connection and one database
 * manager. Registration runs before the services are built, the sync is prepared before the site's
 * row is written, both terminals are added before the user, and a log poll follows each terminal
 * event. Each step's result is printed, ending with the signed-in users.
 */
using Application;
using Application.Database;
using Application.Helpers;
using Backend;
using Domain;
using Domain.DatabaseModels;
using Domain.DTOs;
using Morpho.MorphoAccess.Maci;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// The host's part: a site with an enrolment terminal and an in/out terminal, one user enrolled
    /// and signed in, through the services joined as the program joins them.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            // Gives log4net a basic console setup for the entry assembly's repository, so logging
            // from the services has somewhere to go.
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(Assembly.GetEntryAssembly()));

            // A new site: a local application data folder where the tool never ran
            string dataHome = Path.Combine(Path.GetTempPath(), "garvirel-example");
            // The recursive delete clears files left by earlier runs, so registration and sync
            // start from nothing.
            if (Directory.Exists(dataHome))
            {
                Directory.Delete(dataHome, true);
            }
            Directory.CreateDirectory(dataHome);
            // On Unix, .NET takes the local application data folder from XDG_DATA_HOME, so this
            // must be set before any service is built.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);

            // Stand-ins: two terminals and the backend
            ushort port = Convert.ToUInt16(Constants.DEFAULT_CONNECTION_PARAMS.NetworkPort);
            SimulatedTerminal enrolmentTerminal = SimulatedTerminal.SwitchOn(Constants.DEFAULT_CONNECTION_PARAMS.NetworkAddress, port);
            // Both terminals use the same port and differ only by address.
            SimulatedTerminal doorTerminal = SimulatedTerminal.SwitchOn("127.0.0.2", port);
            string pcId = "example-site-pc";
            // The backend knows one PC id, mapped to its sync credentials; the using block
            // disposes of it when the run ends.
            using (new RegistrationBackend(Constants.URL, new Dictionary<string, SyncParamsDTO>
            {
                { pcId, new SyncParamsDTO { sync_un = pcId, sync_pw = "example", sync_ws = Constants.URL, sync_dbfile = "example-site", Scheme = "basic" } }
            }))
            {
                RegistrationService registration = new RegistrationService();
                // The || short-circuits, so RegisterDevice runs only when isPCRegistered returns
                // false.
                Console.WriteLine("Registered: " + (registration.isPCRegistered() || registration.RegisterDevice(pcId)));

                TerminalConnection terminalConnection = new TerminalConnection();
                DatabaseManager database = new DatabaseManager(registration);
                // This terminalConnection instance is also handed to
                // DeviceConfigurationManagement, DeviceManagement and LogManager, so all of them
                // work through one connection.
                DeviceDatabaseManager deviceDatabase = new DeviceDatabaseManager(terminalConnection, database);
                DeviceManagement devices = new DeviceManagement(database, terminalConnection, new DeviceConfigurationManagement(terminalConnection), deviceDatabase);
                LogManager logs = new LogManager(deviceDatabase, database, terminalConnection, new LogHelper());
                UsersManager users = new UsersManager(database, devices);
                DatabaseSyncHelper sync = new DatabaseSyncHelper(devices, logs);

                // This must come before the insert below, which needs tblDevices to exist in the
                // local database.
                Console.WriteLine("Sync: " + await sync.PrepareForSync());
                // The site's row, as the sync brings it from the backend
                await Constants.LocalDatabase.ExecuteAsync("INSERT INTO tblDevices (device_id, location_id, is_active) VALUES (1, 10, 1)");

                // Only the door terminal has enable_antipassback set; both carry antipassback_time
                // 30, and the two use direction ids 3 and 4.
                foreach (SubDeviceModel device in new[]
                {
                    new SubDeviceModel { subdevice_name = "Enrolment", direction_id = 3, subdevice_type_id = 1, is_active = true, IPAddress = enrolmentTerminal.Address, PortNumber = port, antipassback_time = 30 },
                    new SubDeviceModel { subdevice_name = "Site door", direction_id = 4, subdevice_type_id = 1, is_active = true, IPAddress = doorTerminal.Address, PortNumber = port, enable_antipassback = true, antipassback_time = 30 }
                })
                {
                    DeviceResultDTO added = await devices.AddDevice(device);
                    Console.WriteLine("Added device " + device.subdevice_name + ": " + added.Success);
                }

                // Location 10 matches the location_id of the site row inserted above; the returned
                // id, as a string, becomes the terminal record identifier.
                int userId = await users.AddUserAndGetId(new UserModel { first_name = "Ada", last_name = "Byrne" }, 10);
                Console.WriteLine("Added user: " + userId);

                Console.WriteLine("Face enrolled: " + enrolmentTerminal.EnrolFace(userId.ToString(), "face-template-ada"));
                // The first poll follows enrolment and the second follows the face shown at the
                // door, so each poll has a new terminal event to read.
                Console.WriteLine("Poll: " + await logs.PollDevices());
                Console.WriteLine("Face presented at the door: " + doorTerminal.PresentFace(userId.ToString(), DateTime.Now));
                Console.WriteLine("Poll: " + await logs.PollDevices());

                // Lists the users whom the polls have signed in.
                foreach (OperativeDetailModel user in await users.GetSignedInUsers())
                {
                    Console.WriteLine("Signed in: " + user.first_name + " " + user.last_name + " since " + user.login_date);
                }
            }
        }
    }
}
