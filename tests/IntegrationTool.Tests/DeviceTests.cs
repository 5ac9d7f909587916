/*
 * Drives device management end to end against simulated terminals. Each test opens a Site, then
 * checks both the local database's view of the devices and the settings, users and clock found on
 * each terminal. Tests that need a synced database and wired services use Site.Open. The
 * configuration and clock tests build a bare Site and only switch terminals on. Disposing each
 * Site switches its terminals off and deletes its data folder, so no state carries over from one
 * test to the next.
 */
using Application;
using Domain;
using Domain.DatabaseModels;
using Domain.DTOs;
using Morpho.MorphoAccess.Maci;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace IntegrationTool.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Terminal configuration keys, compared as text: the flag reads "1" when on and "0" on a
        /// fresh terminal, and the timeout holds the device's antipassback_time.
        /// </summary>
        private const string AntiPassback = "ucc.enable_timed_anti_passback";
        private const string AntiPassbackTimeout = "auth_param.timed_anti_passback_same_user_timeout";

        [Fact]
        public async Task DevicesAreListedWithTheirDirectionAndTypeNames()
        {
            using (Site site = await Site.Open())
            {
                await site.AddDevice("127.0.0.1", 1);
                await site.AddDevice("127.0.0.2", 2);

                // Directions come back in table order. The other tests pass 1 for In, 2 for Out
                // and 4 for In/Out, as the device listings here and below confirm.
                Assert.Equal(new[] { "In", "Out", "Enrolment", "In/Out" }, (await site.Devices.GetDirections()).Select(x => x.direction));
                Assert.Equal("VisionPass", (await site.Devices.GetDeviceTypes()).Single().subdevice_type);
                List<SubDeviceDetailDTO> devices = await site.Devices.GetDevices();
                // Site.Device names each device "Gate " plus its address, so each listed name
                // shows which terminal it belongs to.
                Assert.Equal(new[] { "Gate 127.0.0.1 In VisionPass", "Gate 127.0.0.2 Out VisionPass" }, devices.Select(x => x.subdevice_name + " " + x.direction + " " + x.subdevice_type));
            }
        }

        [Fact]
        public async Task AddedDeviceGetsTheSiteUsersAntiPassbackAndClock()
        {
            using (Site site = await Site.Open())
            {
                await site.AddUser("Ada", "Byrne");
                await site.AddUser("Bo", "Kerr");
                await site.AddDevice("127.0.0.1", 1);
                SimulatedTerminal exit = await site.AddDevice("127.0.0.2", 2);

                // Users added before the device are pushed to it when it is added, in the order
                // they were added.
                Assert.Equal(new[] { "Ada", "Bo" }, site.DeviceDatabase.GetAllDeviceUsers(Site.Connection("127.0.0.2")).DeviceRecords.Select(x => x.FirstName));
                // Site.Device enables anti-passback with a timeout of 30, and both values reach
                // the terminal's configuration as text.
                Assert.Equal("1", exit.Setting(AntiPassback));
                Assert.Equal("30", exit.Setting(AntiPassbackTimeout));
                Assert.NotNull(exit.Clock);

                // Each rejected model changes one field of a valid Site.Device: a null name,
                // direction 9 that matches no direction row, and a timeout of 0, which is outside
                // the allowed 1 to 300. A fourth model reuses the first device's address.
                SubDeviceModel unnamed = Site.Device("127.0.0.3", 1);
                unnamed.subdevice_name = null;
                SubDeviceModel noDirection = Site.Device("127.0.0.3", 9);
                SubDeviceModel noTimeout = Site.Device("127.0.0.3", 1);
                noTimeout.antipassback_time = 0;
                Assert.Equal("Device name cannot be empty", (await site.Devices.AddDevice(unnamed)).Message);
                Assert.Equal("Please enter a valid device direction", (await site.Devices.AddDevice(noDirection)).Message);
                Assert.Equal("Please enter a valid timed antipassback value between 1-300", (await site.Devices.AddDevice(noTimeout)).Message);
                Assert.Equal("A device already exists with this IP address", (await site.Devices.AddDevice(Site.Device("127.0.0.1", 2))).Message);
                // None of the four rejected models was stored; only the two good devices are
                // listed.
                Assert.Equal(2, (await site.Devices.GetDevices()).Count);
            }
        }

        [Fact]
        public async Task DeviceIsUpdatedUnlessAnotherHasItsAddress()
        {
            using (Site site = await Site.Open())
            {
                SimulatedTerminal gate = await site.AddDevice("127.0.0.1", 1);
                await site.AddDevice("127.0.0.2", 2);
                // The model takes the first listed device's subdevice id and the site device id
                // held in Constants.DEVICE_DETAILS. It changes the direction to 4, the name, and
                // the timeout to 60.
                SubDeviceModel device = Site.Device("127.0.0.1", 4);
                device.subdevice_id = (await site.Devices.GetDevices())[0].subdevice_id;
                device.device_id = Constants.DEVICE_DETAILS.device_id;
                device.subdevice_name = "Main gate";
                device.antipassback_time = 60;

                Assert.True((await site.Devices.UpdateDevice(device, true)).Success);
                SubDeviceDetailDTO updated = (await site.Devices.GetDevices())[0];
                Assert.Equal("Main gate In/Out", updated.subdevice_name + " " + updated.direction);
                // The new timeout reaches the running terminal, not only the database.
                Assert.Equal("60", gate.Setting(AntiPassbackTimeout));

                device.IPAddress = "127.0.0.2";
                Assert.Equal("A device already exists with this IP address", (await site.Devices.UpdateDevice(device, false)).Message);
                // The refused move leaves the stored address unchanged.
                Assert.Equal("127.0.0.1", (await site.Devices.GetDevices())[0].IPAddress);

                // a device that is switched off can still be deactivated
                gate.SwitchOff();
                // The address is set back first; otherwise the update would hit the
                // duplicate-address refusal above before the deactivation is considered.
                device.IPAddress = "127.0.0.1";
                device.is_active = false;
                Assert.True((await site.Devices.UpdateDevice(device, false)).Success);
            }
        }

        [Fact]
        public async Task DeviceIsRemoved()
        {
            using (Site site = await Site.Open())
            {
                await site.AddDevice("127.0.0.1", 1);
                await site.AddDevice("127.0.0.2", 2);

                // RemoveDevice takes a subdevice id and returns a bool. Removing the first listed
                // device leaves only the second.
                Assert.True(await site.Devices.RemoveDevice((await site.Devices.GetDevices())[0].subdevice_id));
                Assert.Equal("127.0.0.2", (await site.Devices.GetDevices()).Single().IPAddress);
            }
        }

        [Fact]
        public async Task DeviceAddressIsVerified()
        {
            using (Site site = await Site.Open())
            {
                // The terminal is switched on but not added as a device, so VerifyIP is checked
                // against a bare reachable address.
                site.SwitchOn("127.0.0.1");

                Assert.True(site.Devices.VerifyIP(Site.Connection("127.0.0.1")).Success);
                IPVerificationDTO nothingThere = site.Devices.VerifyIP(Site.Connection("127.0.0.9"));
                Assert.False(nothingThere.Success);
                // Only the start of the message is fixed; the rest is not checked.
                Assert.StartsWith("Device cannot be reached", nothingThere.Message);
            }
        }

        [Fact]
        public async Task UpdateDevicesPutsSyncedUsersAndClockOnEveryDevice()
        {
            using (Site site = await Site.Open())
            {
                // These terminals are switched on but not added through DeviceManagement, so only
                // the rows inserted below make them devices.
                SimulatedTerminal gate = site.SwitchOn("127.0.0.1");
                SimulatedTerminal exit = site.SwitchOn("127.0.0.2");
                // what a sync brings down: two devices and a user enrolled elsewhere
                await Constants.LocalDatabase.ExecuteAsync("INSERT INTO tblSubDevices (subdevice_id, device_id, subdevice_name, direction_id, subdevice_type_id, is_active, IPAddress, PortNumber) VALUES (1, 7, 'Gate', 1, 1, 1, '127.0.0.1', ?), (2, 7, 'Exit', 2, 1, 1, '127.0.0.2', ?)", Site.Port, Site.Port);
                await Constants.LocalDatabase.ExecuteAsync("INSERT INTO tblUsers (user_id, first_name, last_name) VALUES (30, 'Cy', 'Moss')");
                await Constants.LocalDatabase.ExecuteAsync("INSERT INTO tblUserLocations (user_id, location_id) VALUES (30, ?)", Site.LocationId);
                // The token's bytes are ASCII text, which the terminal record later shows back as
                // FirstFingerURI.
                await site.Database.InsertUpdateUserToken(new UserTokenModel { user_id = 30, is_active = 1, token_type_id = 55, token_data = System.Text.Encoding.ASCII.GetBytes("face-cy") });

                Assert.True(await site.Devices.UpdateDevices());
                foreach (string address in new[] { "127.0.0.1", "127.0.0.2" })
                {
                    // Each terminal holds exactly the one synced user, identified by user id, with
                    // the token text as its face.
                    DeviceRecordDTO cy = site.DeviceDatabase.GetAllDeviceUsers(Site.Connection(address)).DeviceRecords.Single();
                    Assert.Equal("30 Moss face-cy", cy.Identifier + " " + cy.LastName + " " + cy.FirstFingerURI);
                }
                Assert.NotNull(gate.Clock);
                Assert.NotNull(exit.Clock);
            }
        }

        [Fact]
        public void TerminalConfigurationIsReadAndChanged()
        {
            // A bare Site has no registration, database or services; only TerminalConnection is
            // used here.
            using (Site site = new Site())
            {
                ConfigurationManager nothingOn = new ConfigurationManager(site.TerminalConnection);
                Assert.Null(nothingOn.GetAllConfiguration());
                // With no terminal switched on, reading gives null and writing returns false.
                Assert.False(nothingOn.UpdateConfiguration(new List<ConfigurationValuesDTO> { new ConfigurationValuesDTO { ConfigParameter = AntiPassback, Value = "1" } }));

                SimulatedTerminal defaultTerminal = site.SwitchOn("127.0.0.1");
                SimulatedTerminal other = site.SwitchOn("127.0.0.2");
                // a connection that was reset is not taken for the default terminal's
                site.TerminalConnection.ConnectToTerminal(Site.Connection("127.0.0.2"));
                site.TerminalConnection.ResetConnection();
                ConfigurationManager configuration = new ConfigurationManager(site.TerminalConnection);

                // A fresh terminal starts with timed anti-passback off.
                Assert.Equal("0", configuration.GetAllConfiguration()[AntiPassback]);
                Assert.True(configuration.UpdateConfiguration(new List<ConfigurationValuesDTO>
                {
                    new ConfigurationValuesDTO { ConfigParameter = AntiPassback, Value = "1" },
                    new ConfigurationValuesDTO { ConfigParameter = AntiPassbackTimeout, Value = "45" }
                }));
                Dictionary<string, string> read = configuration.GetConfiguration(new List<string> { AntiPassback, AntiPassbackTimeout });
                // Values come back in the order the keys were asked for.
                Assert.Equal(new[] { "1", "45" }, read.Values);
                // One unknown key fails the whole write. A read that includes one returns null
                // rather than the values of the known keys.
                Assert.False(configuration.UpdateConfiguration(new List<ConfigurationValuesDTO> { new ConfigurationValuesDTO { ConfigParameter = "no.such.key", Value = "1" } }));
                Assert.Null(configuration.GetConfiguration(new List<string> { AntiPassback, "no.such.key" }));

                DeviceConfigurationManagement deviceConfiguration = new DeviceConfigurationManagement(site.TerminalConnection);
                // DeviceConfigurationManagement takes an explicit connection, so the timeout of 90
                // lands only on the second terminal and the default keeps 45.
                Assert.True(deviceConfiguration.UpdateConfigurationValues(Site.Connection("127.0.0.2"), new List<ConfigurationValuesDTO> { new ConfigurationValuesDTO { ConfigParameter = AntiPassbackTimeout, Value = "90" } }));
                Assert.False(deviceConfiguration.UpdateConfigurationValues(Site.Connection("127.0.0.2"), new List<ConfigurationValuesDTO> { new ConfigurationValuesDTO { ConfigParameter = "no.such.key", Value = "1" } }));
                Assert.Equal("90", other.Setting(AntiPassbackTimeout));
                Assert.Equal("45", defaultTerminal.Setting(AntiPassbackTimeout));
            }
        }

        [Fact]
        public void TerminalClockIsSetWhenTheTerminalIsReached()
        {
            using (Site site = new Site())
            {
                SimulatedTerminal terminal = site.SwitchOn("127.0.0.1");
                DeviceConfigurationManagement deviceConfiguration = new DeviceConfigurationManagement(site.TerminalConnection);

                Assert.True(deviceConfiguration.SetDateTime(Site.Connection("127.0.0.1")));
                // The clock is written as eight digits, a T and six digits, with the UTC offset
                // display format.
                Assert.Matches(@"^\d{8}T\d{6}$", terminal.Clock);
                Assert.Equal(TimeHourDisplayFormat.UTCOFFSET, terminal.ClockFormat);
                // An address with no terminal gives false rather than throwing.
                Assert.False(deviceConfiguration.SetDateTime(Site.Connection("127.0.0.9")));
            }
        }
    }
}
