/*
 * Checks registering the PC with the backend and what a later start recovers: the encrypted
 * identifier file, the sync details, the database key derived from the PC id, and the created
 * tables. A fresh start is simulated by clearing Constants.DEVICE_SYNC_DETAILS and
 * Constants.LocalDatabase. New RegistrationService or DatabaseManager objects then have to rebuild
 * state from the identifier file alone.
 */
using Application;
using Application.Database;
using Domain;
using Domain.DatabaseModels;
using Domain.Enums;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace IntegrationTool.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void PcRegistersAndIsFoundRegisteredOnTheNextStart()
        {
            using (Site site = new Site())
            {
                // An id the backend doesn't know is refused and leaves no sync details and no
                // registration.
                Assert.False(site.Registration.RegisterDevice("unknown-pc"));
                Assert.Null(Constants.DEVICE_SYNC_DETAILS);
                Assert.False(new RegistrationService().isPCRegistered());

                Assert.True(site.Registration.RegisterDevice(Site.PcId));
                Assert.Equal("pw", Constants.DEVICE_SYNC_DETAILS.sync_pw);
                Assert.True(File.Exists(DatabaseHelper.GetIdentifierPath()));

                Constants.DEVICE_SYNC_DETAILS = null;
                // A new service finds the registration from the identifier file; its first field
                // is the PC id, which also becomes sync_un.
                RegistrationService nextStart = new RegistrationService();
                Assert.True(nextStart.isPCRegistered());
                Assert.Equal(Site.PcId, nextStart.GetIdentifier()[0]);
                Assert.Equal(Site.PcId, Constants.DEVICE_SYNC_DETAILS.sync_un);
            }
        }

        [Fact]
        public async Task RegisteredPcOpensItsDatabaseWithTheKeyOfItsIdentifier()
        {
            using (Site site = await Site.Open())
            {
                int firstId = await site.Database.AddUserAndGetId(new UserModel { first_name = "Ada", last_name = "Byrne" });
                await site.Database.AddUserProject(firstId, Site.LocationId);

                // the next start: the sync details come from the identifier file
                Constants.DEVICE_SYNC_DETAILS = null;
                Constants.LocalDatabase = null;
                DatabaseManager database = new DatabaseManager(new RegistrationService());
                // The database key is derived from the PC id read back from the identifier file.
                Assert.Equal(AESCrypt.GetEncryptionKey(Site.PcId), Constants.DatabaseEncryptionKey);

                int userId = await database.AddUserAndGetId(new UserModel { first_name = "Bo", last_name = "Kerr" });
                Assert.True(await database.AddUserProject(userId, Site.LocationId));
                Assert.Equal(new[] { "Byrne", "Kerr" }, (await database.GetProjectUsers(Site.LocationId)).Select(x => x.last_name).OrderBy(x => x));
                // Users are scoped by location, so the next location sees none.
                Assert.Empty(await database.GetProjectUsers(Site.LocationId + 1));

                // an identifier saved on another network adapter: the database is not opened
                File.WriteAllText(DatabaseHelper.GetIdentifierPath(), AESCrypt.Encrypt(Site.PcId + ",0A1B2C3D4E5F"));
                Constants.DEVICE_SYNC_DETAILS = null;
                Constants.LocalDatabase = null;
                new DatabaseManager(new RegistrationService());
                Assert.Null(Constants.LocalDatabase);
            }
        }

        [Fact]
        public async Task SyncCreatesTheTablesAndFailsOnABadServerAddress()
        {
            using (Site site = await Site.Open())
            {
                string[] tables = (await Constants.LocalDatabase.QueryScalarsAsync<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE 'tbl%'")).ToArray();
                // Sync creates nine tbl tables and fills the four direction rows.
                Assert.Equal(9, tables.Length);
                Assert.Equal(4, (await site.Devices.GetDirections()).Count);

                Constants.DEVICE_SYNC_DETAILS.sync_ws = "backend.local";
                // A sync address that doesn't reach the backend gives SYNC_ERROR instead of
                // throwing.
                Assert.Equal(SyncResultStatus.SYNC_ERROR, await site.Sync.PrepareForSync());
            }
        }
    }
}
