/*
 * Tests the terminal user database and the encryption helper. DeviceDatabaseManager adds, reads
 * and removes records on a simulated terminal, pushes the site's users and tokens, and moves
 * records from temporary to real user ids after a sync. Users reads back the first terminal's
 * records as identifier, first name and face text, so whole records compare as strings.
 */
using Application;
using Domain;
using Domain.DatabaseModels;
using Domain.DTOs;
using Domain.DTOs.BiometricFormats;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace IntegrationTool.Tests
{
    public class TerminalTests
    {
        [Fact]
        public void AesCryptRoundTripsAndRefusesTextThatIsNotBase64()
        {
            string secret = "sync-user,0A1B2C3D4E5F";
            string encrypted = AESCrypt.Encrypt(secret);

            Assert.NotEqual(secret, encrypted);
            Assert.Equal(secret, AESCrypt.Decrypt(encrypted));
            // Text that isn't base64 gives null rather than an exception.
            Assert.Null(AESCrypt.Decrypt("not base64 at all!"));
        }

        [Fact]
        public void TerminalUsersAreAddedReadAndRemoved()
        {
            using (Site site = new Site())
            {
                site.SwitchOn("127.0.0.1");
                // Only terminal calls are made, so no database manager is given.
                DeviceDatabaseManager deviceDatabase = new DeviceDatabaseManager(site.TerminalConnection, null);
                // The record calls below take no address and act on the terminal connected here.
                Assert.True(deviceDatabase.EstablishTerminalConnection(Site.Connection("127.0.0.1")));

                Assert.True(deviceDatabase.AddRecord(new DeviceRecordDTO("11") { FirstName = "Ada", LastName = "Byrne", Face = new Face("face-ada") }));
                Assert.True(deviceDatabase.AddMultipleUserRecords(new List<DeviceRecordDTO> { new DeviceRecordDTO("12") { FirstName = "Bo", LastName = "Kerr" } }));
                // A second record with an existing identifier is refused.
                Assert.False(deviceDatabase.AddRecord(new DeviceRecordDTO("11") { FirstName = "Other" }));

                DeviceRecordResultDTO users = deviceDatabase.GetAllDeviceUsers(Site.Connection("127.0.0.1"));
                Assert.True(users.DeviceReached);
                Assert.Equal(new[] { "11", "12" }, users.DeviceRecords.Select(x => x.Identifier));
                // The Face text is read back as FirstFingerURI.
                Assert.Equal("face-ada", deviceDatabase.GetRecord("11").FirstFingerURI);
                Assert.Equal("Kerr", deviceDatabase.GetRecord("12").LastName);

                Assert.True(deviceDatabase.RemoveRecord("11"));
                // Removing a record that is already gone returns false.
                Assert.False(deviceDatabase.RemoveRecord("11"));
                Assert.Null(deviceDatabase.GetRecord("11"));
                Assert.Equal(new[] { "12" }, deviceDatabase.GetAllDeviceUsers(Site.Connection("127.0.0.1")).DeviceRecords.Select(x => x.Identifier));

                DeviceRecordResultDTO nothingOn = deviceDatabase.GetAllDeviceUsers(Site.Connection("127.0.0.98"));
                Assert.False(nothingOn.DeviceReached);
                // An unreachable terminal gives null records, not an empty list.
                Assert.Null(nothingOn.DeviceRecords);
            }
        }

        [Fact]
        public async Task SiteUsersReachTheTerminalAndChangesReplaceTheirRecords()
        {
            using (Site site = await Site.Open())
            {
                site.SwitchOn("127.0.0.1");
                int ada = await site.AddUser("Ada", "Byrne");
                int bo = await site.AddUser("Bo", "Kerr");
                await site.Database.InsertUpdateUserToken(new UserTokenModel { user_id = ada, is_active = 1, token_type_id = 55, token_data = Encoding.ASCII.GetBytes("face-ada") });

                Assert.True(await site.DeviceDatabase.UpdateTerminalWithExistingUsers(Site.Connection("127.0.0.1")));
                // The user without a token has an empty face, which leaves a trailing space.
                Assert.Equal(new[] { ada + " Ada face-ada", bo + " Bo " }, Users(site));

                // The new token for the same user replaces the face on the terminal.
                await site.Database.InsertUpdateUserToken(new UserTokenModel { user_id = ada, token_type_id = 55, token_data = Encoding.ASCII.GetBytes("face-ada-2") });
                await Constants.LocalDatabase.ExecuteAsync("UPDATE tblUsers SET first_name = 'Bob' WHERE user_id = ?", bo);
                Assert.True(await site.DeviceDatabase.UpdateTerminalWithExistingUsers(Site.Connection("127.0.0.1")));
                // The lines are sorted before comparing, so the check doesn't depend on the
                // terminal's record order.
                Assert.Equal(new[] { ada + " Ada face-ada-2", bo + " Bob " }, Users(site).OrderBy(x => x));
                Assert.False(await site.DeviceDatabase.UpdateTerminalWithExistingUsers(Site.Connection("127.0.0.98")));
            }
        }

        [Fact]
        public async Task TerminalRecordsMoveFromTemporaryToRealUserIds()
        {
            using (Site site = await Site.Open())
            {
                await site.AddDevice("127.0.0.1", 1);
                // Only one terminal is switched on, so this record goes to it.
                site.DeviceDatabase.AddRecord(new DeviceRecordDTO("3") { FirstName = "Ada", Face = new Face("face-ada") });
                // an earlier push put user 22 on the terminal, without the face enrolled as 4
                site.DeviceDatabase.AddMultipleUserRecords(new List<DeviceRecordDTO> { new DeviceRecordDTO("4") { FirstName = "Cy", Face = new Face("face-cy") }, new DeviceRecordDTO("22") { FirstName = "Cy" } });
                // the sync gave the users added here as 3 and 4 the ids 20 and 22; user 21 kept its id
                await Constants.LocalDatabase.ExecuteAsync("INSERT INTO tblUsers (user_id, temp_user_id, first_name) VALUES (20, 3, 'Ada'), (21, 21, 'Bo'), (22, 4, 'Cy')");
                await Constants.LocalDatabase.ExecuteAsync("INSERT INTO tblUserLocations (user_id, location_id) VALUES (20, ?), (21, ?), (22, ?)", Site.LocationId, Site.LocationId, Site.LocationId);

                // Record 3 becomes 20 with its face. Record 4 stays because a record 22 is already
                // there, and user 21 needs no move.
                await site.DeviceDatabase.UpdateDeviceUserIds(await site.Devices.GetDevices());
                Assert.Equal(new[] { "20 Ada face-ada", "22 Cy ", "4 Cy face-cy" }, Users(site).OrderBy(x => x));
                // No user is left with a temp id afterwards, including user 22, whose record was
                // not moved.
                Assert.Empty(await site.Database.GetUsersWithTempId());
            }
        }

        private static IEnumerable<string> Users(Site site)
        {
            return site.DeviceDatabase.GetAllDeviceUsers(Site.Connection("127.0.0.1")).DeviceRecords.Select(x => x.Identifier + " " + x.FirstName + " " + x.FirstFingerURI);
        }
    }
}
