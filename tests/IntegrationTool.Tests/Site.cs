/*
 * Builds the whole program around one test. Each Site gets its own temporary data folder, resets
 * the static Constants the services read, starts the registration backend on a free loopback port,
 * and records the terminals it switches on so Dispose can switch them off. Open registers the PC,
 * builds the services in dependency order, syncs and inserts the site's device row. Because
 * Constants is static and shared, the assembly attribute runs tests one at a time.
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
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IntegrationTool.Tests
{
    /// <summary>
    /// A site as the program joins it: the backend stand-in, a data folder of its own, the services,
    /// and the simulated terminals switched on for the test.
    /// </summary>
    public class Site : IDisposable
    {
        public const string PcId = "site-pc-1";
        public const int LocationId = 42;
        /// <summary>
        /// Every simulated terminal listens on this port; terminals differ only by loopback
        /// address.
        /// </summary>
        public const ushort Port = 11010;

        /// <summary>
        /// A fresh folder per Site, so no test sees another's database or identifier file.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "it-tests-" + Guid.NewGuid().ToString("N"));
        public readonly RegistrationBackend Backend;
        public readonly List<SimulatedTerminal> Terminals = new List<SimulatedTerminal>();
        public TerminalConnection TerminalConnection;
        public RegistrationService Registration;
        /// <summary>
        /// Set by Open; a Site created with new has only TerminalConnection and Registration.
        /// </summary>
        public DatabaseManager Database;
        public DeviceDatabaseManager DeviceDatabase;
        public DeviceConfigurationManagement DeviceConfiguration;
        public DeviceManagement Devices;
        public LogManager Logs;
        public UsersManager Users;
        public DatabaseSyncHelper Sync;

        public Site()
        {
            // A new PC: its local application data folder, without the tool's folder
            Directory.CreateDirectory(Folder);
            // On Linux .NET resolves the local application data folder from XDG_DATA_HOME, so the
            // program's files land in Folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            // Constants outlive a test, so every field a previous Site may have set is cleared.
            Constants.TERMINAL_CONNECTED = false;
            Constants.TerminalConnection = null;
            Constants.ConfigProxy = null;
            Constants.DEVICE_DETAILS = null;
            Constants.DEVICE_SYNC_DETAILS = null;
            Constants.LocalDatabase = null;
            Constants.DatabaseEncryptionKey = null;
            // The default terminal is the first loopback address, which the configuration test
            // relies on.
            Constants.DEFAULT_CONNECTION_PARAMS = new ConnectionDTO { NetworkAddress = "127.0.0.1", NetworkPort = Port.ToString() };
            // Port 0 lets the system pick a free port. The listener only reads that number and is
            // stopped so the backend can bind it.
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            Constants.URL = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port + "/";
            freePort.Stop();
            // The backend knows only PcId, and its sync details point back at the same URL.
            Backend = new RegistrationBackend(Constants.URL, new Dictionary<string, SyncParamsDTO>
            {
                { PcId, new SyncParamsDTO { sync_un = PcId, sync_pw = "pw", sync_ws = Constants.URL, sync_dbfile = "site", Scheme = "basic" } }
            });
            TerminalConnection = new TerminalConnection();
            Registration = new RegistrationService();
        }

        /// <summary>
        /// Registers the PC, joins the services and syncs; with <paramref name="siteRow"/> the sync also
        /// brings down the site's device row.
        /// </summary>
        public static async Task<Site> Open(bool siteRow = true)
        {
            Site site = new Site();
            Assert.True(site.Registration.RegisterDevice(PcId));
            // Each service takes the ones built before it, so this order cannot be rearranged.
            site.Database = new DatabaseManager(site.Registration);
            site.DeviceDatabase = new DeviceDatabaseManager(site.TerminalConnection, site.Database);
            site.DeviceConfiguration = new DeviceConfigurationManagement(site.TerminalConnection);
            site.Devices = new DeviceManagement(site.Database, site.TerminalConnection, site.DeviceConfiguration, site.DeviceDatabase);
            site.Logs = new LogManager(site.DeviceDatabase, site.Database, site.TerminalConnection, new LogHelper());
            site.Users = new UsersManager(site.Database, site.Devices);
            site.Sync = new DatabaseSyncHelper(site.Devices, site.Logs);
            // Sync must succeed, since it creates the local tables every test uses.
            Assert.Equal(Domain.Enums.SyncResultStatus.SYNC_SUCCESS, await site.Sync.PrepareForSync());
            if (siteRow)
            {
                // Device 7 at LocationId is the site's device row that later inserts and time logs
                // refer to.
                await Constants.LocalDatabase.ExecuteAsync("INSERT INTO tblDevices (device_id, location_id, is_active) VALUES (7, ?, 1)", LocationId);
            }
            return site;
        }

        public SimulatedTerminal SwitchOn(string address)
        {
            SimulatedTerminal terminal = SimulatedTerminal.SwitchOn(address, Port);
            // Recording the terminal lets Dispose switch it off even when a test fails.
            Terminals.Add(terminal);
            return terminal;
        }

        /// <summary>
        /// Switches a terminal on and adds it as a device with the given direction.
        /// </summary>
        public async Task<SimulatedTerminal> AddDevice(string address, int direction)
        {
            SimulatedTerminal terminal = SwitchOn(address);
            DeviceResultDTO result = await Devices.AddDevice(Device(address, direction));
            // The result's message becomes the failure text when the device is refused.
            Assert.True(result.Success, result.Message);
            return terminal;
        }

        /// <summary>
        /// A model that passes validation: type 1, active, anti-passback on with timeout 30; tests
        /// change one field to make it invalid.
        /// </summary>
        public static SubDeviceModel Device(string address, int direction)
        {
            return new SubDeviceModel
            {
                subdevice_name = "Gate " + address,
                direction_id = direction,
                subdevice_type_id = 1,
                is_active = true,
                IPAddress = address,
                PortNumber = Port,
                enable_antipassback = true,
                antipassback_time = 30
            };
        }

        public static ConnectionDTO Connection(string address)
        {
            return new ConnectionDTO { NetworkAddress = address, NetworkPort = Port.ToString() };
        }

        public async Task<int> AddUser(string firstName, string lastName)
        {
            return await Users.AddUserAndGetId(new UserModel { first_name = firstName, last_name = lastName }, LocationId);
        }

        public void Dispose()
        {
            // Terminals and backend are stopped first, and the database is closed before its
            // folder is deleted.
            foreach (SimulatedTerminal terminal in Terminals)
            {
                terminal.SwitchOff();
            }
            Backend.Dispose();
            Constants.LocalDatabase?.CloseAsync().Wait();
            Directory.Delete(Folder, true);
        }
    }
}
