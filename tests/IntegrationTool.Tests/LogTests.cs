/*
 * Covers site users and terminal logs. Users added to the site reach every device, terminal logs
 * are read and cleared, and a poll turns enrolment logs into user tokens and recognition logs into
 * tblTimeLogs rows. Tests open a synced Site, enrol users and a first device through EnrolledSite,
 * and present faces at fixed hours from Day. Rows read back through TimeLogs are then compared.
 * SQLite triggers that abort inserts make saving fail, to check that a failed step keeps nothing
 * partial and that terminals keep their logs until a poll succeeds.
 */
using Domain;
using Domain.DatabaseModels;
using Domain.DTOs;
using Domain.Helpers;
using Morpho.MorphoAccess.Maci;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace IntegrationTool.Tests
{
    public class LogTests
    {
        /// <summary>
        /// Faces are presented at hour and minute offsets from this midnight, so each expected log
        /// time is known exactly.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 7);
        /// <summary>
        /// Aborts every insert into tblTimeLogs; the tests create it to make a poll fail and drop
        /// it by its name, no_time_logs, so the next poll succeeds.
        /// </summary>
        private const string FullTimeLogs = "CREATE TRIGGER no_time_logs BEFORE INSERT ON tblTimeLogs BEGIN SELECT RAISE(ABORT, 'disk full'); END";

        [Fact]
        public async Task AddedUsersGetIdsAndARecordOnEveryDevice()
        {
            using (Site site = await Site.Open())
            {
                await site.AddDevice("127.0.0.1", 3);
                await site.AddDevice("127.0.0.2", 4);

                int ada = await site.AddUser("Ada", "Byrne");
                int bo = await site.AddUser("Bo", "Kerr");
                Assert.NotEqual(ada, bo);
                // Users added here get a temp_user_id and are listed in the order they were added.
                List<UserModel> added = await site.Database.GetUsersWithTempId();
                Assert.Equal(new[] { ada, bo }, added.Select(x => x.user_id));
                Assert.All(added, x => Assert.NotNull(x.temp_user_id));
                // AddUserForEnrolment pushes a user with no local row; it still reaches both
                // terminals, after the two site users.
                Assert.True(await site.Devices.AddUserForEnrolment(new UserModel { user_id = 99, first_name = "Cy" }));
                foreach (string address in new[] { "127.0.0.1", "127.0.0.2" })
                {
                    Assert.Equal(new[] { ada + " Ada", bo + " Bo", "99 Cy" }, site.DeviceDatabase.GetAllDeviceUsers(Site.Connection(address)).DeviceRecords.Select(x => x.Identifier + " " + x.FirstName));
                }

                // the user's link to the site cannot be saved: no user is left behind
                await Constants.LocalDatabase.ExecuteAsync("CREATE TRIGGER no_links BEFORE INSERT ON tblUserLocations BEGIN SELECT RAISE(ABORT, 'disk full'); END");
                // -1 is AddUser's failure value. The count staying at 2 shows the new user row is
                // not kept either.
                Assert.Equal(-1, await site.AddUser("Di", "Lane"));
                Assert.Equal(2, await Constants.LocalDatabase.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM tblUsers"));
            }
        }

        [Fact]
        public async Task SignedInUsersAreThoseNotSignedOut()
        {
            // Open(false) leaves out the tblDevices row; it is inserted by hand once the empty
            // result has been checked.
            using (Site site = await Site.Open(false))
            {
                Assert.Empty(await site.Users.GetSignedInUsers());
                await Constants.LocalDatabase.ExecuteAsync("INSERT INTO tblDevices (device_id, location_id, is_active) VALUES (7, ?, 1)", Site.LocationId);
                int ada = await site.AddUser("Ada", "Byrne");
                int bo = await site.AddUser("Bo", "Kerr");
                await site.Database.InsertTimeLog(new TimeLogsModel { location_id = Site.LocationId, user_id = ada, login_date = "2026-12-07 08:00:00" });
                // The first user has only a login and the second has a logoff, so only the first
                // counts as signed in.
                await site.Database.InsertTimeLog(new TimeLogsModel { location_id = Site.LocationId, user_id = bo, login_date = "2026-12-07 07:00:00", logoff_date = "2026-12-07 12:00:00" });

                OperativeDetailModel signedIn = (await site.Users.GetSignedInUsers()).Single();
                Assert.Equal("Ada 2026-12-07 08:00:00", signedIn.first_name + " " + signedIn.login_date);
            }
        }

        [Fact]
        public async Task TerminalLogsAreReadWithTheirDeviceAndDate()
        {
            using (Site site = await Site.Open())
            {
                // In a fresh database EnrolledSite's users are expected to get ids 1 and 2, which
                // the identifiers below refer to.
                SimulatedTerminal gate = await EnrolledSite(site, 1);
                gate.PresentFace("1", Day.AddHours(8));
                // Identifier 3 matches no record, so its log has no user id and a failed action.
                gate.PresentFace("3", Day.AddHours(9));
                SubDeviceModel device = (await site.Database.GetSubDevices(true)).Single();

                DeviceLogsResultDTO result = site.Logs.GetLogs(device);
                Assert.True(result.DeviceReached);
                Assert.Equal(new[] { "2026-12-07 08:00:00 1 LOG_ACTION_USER_CONTROL_SUCCESSFUL", "2026-12-07 09:00:00 LOG_ACTION_USER_CONTROL_FAILED" },
                    result.Logs.Select(x => (x.Date + " " + x.UserId).Trim() + " " + x.Action));
                // Each log's Id holds the device's subdevice id as text, not a log number.
                Assert.All(result.Logs, x => Assert.Equal(device.subdevice_id.ToString(), x.Id));

                gate.SwitchOff();
                // A switched-off terminal is reported through DeviceReached rather than by
                // throwing.
                Assert.False(site.Logs.GetLogs(device).DeviceReached);
            }
        }

        [Fact]
        public async Task LogsAreClearedOnAllOrSomeDevices()
        {
            using (Site site = await Site.Open())
            {
                SimulatedTerminal gate = await EnrolledSite(site, 1);
                SimulatedTerminal exit = await site.AddDevice("127.0.0.2", 2);
                gate.PresentFace("1", Day);
                exit.PresentFace("1", Day);
                List<SubDeviceModel> devices = await site.Database.GetSubDevices(true);

                Assert.True(site.Logs.DeleteDeviceLogs(devices.Take(1).ToList()));
                // Clearing only the first device leaves the second with its one log.
                Assert.Equal(new[] { 0, 1 }, devices.Select(x => site.Logs.GetLogs(x).Logs.Count));
                exit.PresentFace("1", Day);
                Assert.True(await site.Logs.DeleteAllLogs());
                Assert.Equal(new[] { 0, 0 }, devices.Select(x => site.Logs.GetLogs(x).Logs.Count));

                exit.SwitchOff();
                // With one terminal off, clearing the list reports false.
                Assert.False(site.Logs.DeleteDeviceLogs(devices));
            }
        }

        [Fact]
        public async Task EnrolmentBecomesAUserTokenOnEveryDevice()
        {
            using (Site site = await Site.Open())
            {
                SimulatedTerminal enrolment = await site.AddDevice("127.0.0.1", 3);
                await site.AddDevice("127.0.0.2", 4);
                int ada = await site.AddUser("Ada", "Byrne");
                // The enrolment terminal logs a face for the new user's id.
                Assert.True(enrolment.EnrolFace(ada.ToString(), "face-ada"));

                // One poll saves the enrolment as the user's token, pushes it to the other
                // device's record and empties the enrolment terminal's logs.
                Assert.True(await site.Logs.PollDevices());
                Assert.Equal("face-ada", (await site.Database.GetExistingUserTokens(Site.LocationId)).Single().token_data);
                Assert.Equal("face-ada", site.DeviceDatabase.GetAllDeviceUsers(Site.Connection("127.0.0.2")).DeviceRecords.Single().FirstFingerURI);
                Assert.Empty(site.Logs.GetLogs((await site.Database.GetSubDevices(true))[0]).Logs);
            }
        }

        [Fact]
        public async Task InAndOutDevicesBecomeTimeLogsAndADoubleTapAZeroHourLog()
        {
            using (Site site = await Site.Open())
            {
                SimulatedTerminal gate = await EnrolledSite(site, 1);
                SimulatedTerminal exit = await site.AddDevice("127.0.0.2", 2);
                // User 1 goes in at 8 and out at 17 on separate devices; user 2 taps the In device
                // twice, a minute apart.
                gate.PresentFace("1", Day.AddHours(8));
                exit.PresentFace("1", Day.AddHours(17));
                gate.PresentFace("2", Day.AddHours(9));
                gate.PresentFace("2", Day.AddHours(9).AddMinutes(1));

                // the time logs cannot be saved: the terminals keep their logs for the next poll
                await Constants.LocalDatabase.ExecuteAsync(FullTimeLogs);
                // While the trigger is in place the poll returns false. Once it is dropped, the
                // next poll yields all three rows exactly once, so the first poll neither saved
                // rows nor lost the terminal logs.
                Assert.False(await site.Logs.PollDevices());
                await Constants.LocalDatabase.ExecuteAsync("DROP TRIGGER no_time_logs");
                Assert.True(await site.Logs.PollDevices());
                // A second In with no Out between them closes the first log with its logoff equal
                // to its login, a zero-hour log. The second In stays open with an empty logoff.
                Assert.Equal(new[]
                {
                    "1 2026-12-07 08:00:00 2026-12-07 17:00:00",
                    "2 2026-12-07 09:00:00 2026-12-07 09:00:00",
                    "2 2026-12-07 09:01:00 "
                }, await TimeLogs(site));
                // The Out device's logs are emptied once the poll has saved them.
                Assert.Empty(site.Logs.GetLogs((await site.Database.GetSubDevices(true))[1]).Logs);
            }
        }

        [Fact]
        public async Task OneInOutDeviceBecomesTimeLogs()
        {
            using (Site site = await Site.Open())
            {
                SimulatedTerminal door = await EnrolledSite(site, 4);
                // On an In/Out device a user's taps alternate. User 1's taps at 8:00 and 16:00
                // make one closed log, and user 2's single tap leaves that user signed in.
                door.PresentFace("1", Day.AddHours(8));
                door.PresentFace("2", Day.AddHours(8).AddMinutes(5));
                door.PresentFace("1", Day.AddHours(16));

                await Constants.LocalDatabase.ExecuteAsync(FullTimeLogs);
                // The failed poll keeps the terminal's logs, so the next poll still builds both
                // rows.
                Assert.False(await site.Logs.PollDevices());
                await Constants.LocalDatabase.ExecuteAsync("DROP TRIGGER no_time_logs");
                Assert.True(await site.Logs.PollDevices());
                Assert.Equal(new[] { "1 2026-12-07 08:00:00 2026-12-07 16:00:00", "2 2026-12-07 08:05:00 " }, await TimeLogs(site));
                Assert.Equal("Bo", (await site.Users.GetSignedInUsers()).Single().first_name);
                Assert.Empty(site.Logs.GetLogs((await site.Database.GetSubDevices(true))[0]).Logs);
            }
        }

        /// <summary>
        /// Users 1 and 2 with face tokens, and a first device with the given direction on 127.0.0.1.
        /// </summary>
        private static async Task<SimulatedTerminal> EnrolledSite(Site site, int direction)
        {
            foreach (string name in new[] { "Ada", "Bo" })
            {
                // Users are added before the device, so AddDevice pushes them and their face
                // tokens to the terminal.
                int id = await site.AddUser(name, "Byrne");
                // The face text is "face-" plus the new user id.
                await site.Database.InsertUpdateUserToken(new UserTokenModel { user_id = id, is_active = 1, token_type_id = 55, token_data = Encoding.ASCII.GetBytes("face-" + id) });
            }
            return await site.AddDevice("127.0.0.1", direction);
        }

        private static async Task<string[]> TimeLogs(Site site)
        {
            List<TimeLogsModel> logs = await Constants.LocalDatabase.QueryAsync<TimeLogsModel>("SELECT * FROM tblTimeLogs ORDER BY user_id, login_date");
            // Rows are ordered by user and login. Each becomes user id, login and logoff, and an
            // empty logoff leaves a trailing space.
            return logs.Select(x => x.user_id + " " + x.login_date + " " + x.logoff_date).ToArray();
        }
    }
}
