using Application;
using Domain.DTOs;
using Domain.DTOs.BiometricFormats;
using System.Collections.Generic;
using System.Linq;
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
            Assert.Equal("", AESCrypt.Decrypt("not base64 at all!"));
        }

        [Fact]
        public void TerminalUsersAreAddedReadAndRemoved()
        {
            using (Site site = new Site())
            {
                site.SwitchOn("127.0.0.1");
                DeviceDatabaseManager deviceDatabase = new DeviceDatabaseManager(site.TerminalConnection, null);
                Assert.True(deviceDatabase.EstablishTerminalConnection(Site.Connection("127.0.0.1")));

                Assert.True(deviceDatabase.AddRecord(new DeviceRecordDTO("11") { FirstName = "Ada", LastName = "Byrne", Face = new Face("face-ada") }));
                Assert.True(deviceDatabase.AddMultipleUserRecords(new List<DeviceRecordDTO> { new DeviceRecordDTO("12") { FirstName = "Bo", LastName = "Kerr" } }));
                Assert.False(deviceDatabase.AddRecord(new DeviceRecordDTO("11") { FirstName = "Other" }));

                DeviceRecordResultDTO users = deviceDatabase.GetAllDeviceUsers(Site.Connection("127.0.0.1"));
                Assert.True(users.DeviceReached);
                Assert.Equal(new[] { "11", "12" }, users.DeviceRecords.Select(x => x.Identifier));
                Assert.Equal("face-ada", deviceDatabase.GetRecord("11").FirstFingerURI);
                Assert.Equal("Kerr", deviceDatabase.GetRecord("12").LastName);

                Assert.True(deviceDatabase.RemoveRecord("11"));
                Assert.False(deviceDatabase.RemoveRecord("11"));
                Assert.Null(deviceDatabase.GetRecord("11"));
                Assert.Equal(new[] { "12" }, deviceDatabase.GetAllDeviceUsers(Site.Connection("127.0.0.1")).DeviceRecords.Select(x => x.Identifier));
            }
        }
    }
}
