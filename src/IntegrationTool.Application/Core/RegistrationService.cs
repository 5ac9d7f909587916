/*
 * Registers this PC with the backend and keeps that registration in a local file. RegisterDevice
 * encrypts a device id and posts it to GetSyncAuth. It then decrypts and deserializes the returned
 * sync parameters, stores them in Constants.DEVICE_SYNC_DETAILS and writes an encrypted
 * "identifier,mac" line to the identifier file. isPCRegistered reads that file back and re-runs
 * RegisterDevice with the stored identifier, but only when the stored MAC equals this machine's
 * current one. Errors are swallowed or logged, so callers only ever see false or null.
 */
using Domain;
using Domain.DTOs;
using Domain.Interfaces;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Application
{
    public class RegistrationService : IRegistrationService
    {
        /// <summary>
        /// Sends HTTP Basic credentials taken from app settings, accepts response bodies of at most
        /// 256000 bytes and times out after 20 seconds.
        /// </summary>
        private readonly HttpClient client;
        /// <summary>
        /// Physical address of the first interface reported as Up, as hex digits without
        /// separators, or null when no interface is up; it is compared against and written into the
        /// identifier file.
        /// </summary>
        private string macAddress;

        public RegistrationService()
        {
            string apiUsername = System.Configuration.ConfigurationManager.AppSettings.Get("BackendServicesUsername");
            string apiPassword = System.Configuration.ConfigurationManager.AppSettings.Get("BackendServicesPassword");
            string credentials = String.Format("{0}:{1}", apiUsername, apiPassword);
            // Basic auth expects "username:password" encoded as bytes and then base64.
            string authorization = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credentials));
            client = new HttpClient();
            client.MaxResponseContentBufferSize = 256000;
            client.Timeout = TimeSpan.FromSeconds(20);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authorization);
            macAddress = System.Net.NetworkInformation.NetworkInterface
            .GetAllNetworkInterfaces()
            .Where(nic => nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
            .Select(nic => nic.GetPhysicalAddress().ToString())
            .FirstOrDefault();
        }

        public bool isPCRegistered()
        {
            try
            {
                if (File.Exists(Database.DatabaseHelper.GetIdentifierPath()))
                {
                    var identifierDetails = GetIdentifier();
                    // Index 0 is the identifier and index 1 the MAC, as SaveIdentifier writes
                    // them. An empty file makes GetIdentifier return null, so the indexing throws
                    // and the catch below yields false.
                    if (identifierDetails[1] == this.macAddress)
                    {
                        // Registration is repeated on every check, so a true result also refreshes
                        // DEVICE_SYNC_DETAILS and rewrites the identifier file.
                        return this.RegisterDevice(identifierDetails[0]);
                    }
                }
            }
            catch (Exception)
            {
                
            }
            return false;
        }

        public bool RegisterDevice(string id)
        {
            try
            {
                // A timeout or transport failure from the blocking call inside
                // GetDeviceCredentials is caught here and turns into false.
                var syncDetails = GetDeviceCredentials(id);
                if (syncDetails != null)
                {
                    // The file stores the returned sync_un, not the id passed in, so later checks
                    // send sync_un.
                    SaveIdentifier(syncDetails.sync_un);
                    Constants.DEVICE_SYNC_DETAILS = syncDetails;
                    return true;
                }
            }
            catch (Exception)
            {
                
            }
            return false;
        }

        public SyncParamsDTO GetDeviceCredentials(string id)
        {
            var model = new SyncDeviceModel()
            {
                Unique_device_id = AESCrypt.Encrypt(id),
                IsEncrypted = true
            };

            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(Constants.URL);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                StringContent content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");
                // Blocks on the asynchronous call. A non-success status skips parsing and falls
                // through to null.
                var result = httpClient.PostAsync("GetSyncAuth", content).Result;
                if (result.IsSuccessStatusCode)
                {
                    try
                    {
                        var restResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<RestResponse>(result.Content.ReadAsStringAsync().Result);
                        if (restResponse != null && restResponse.success)
                        {
                            // The result payload is itself encrypted JSON, so it must be decrypted
                            // before SyncParamsDTO can be deserialized.
                            var credentials = AESCrypt.Decrypt(restResponse.result);
                            if (credentials != null)
                            {
                                return Newtonsoft.Json.JsonConvert.DeserializeObject<SyncParamsDTO>(credentials);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Constants.log.Error("GetDeviceCredentials() -> The backend's answer could not be read->" + ex.Message);
                    }
                }
            }
            return null;
        }

        private void SaveIdentifier(string identifier)
        {
            try
            {
                // GetIdentifier splits on commas, so this only reads back correctly while the
                // identifier contains no comma.
                var credentials = AESCrypt.Encrypt(identifier + "," + macAddress);
                FileInfo fileInfo = new FileInfo(Database.DatabaseHelper.GetIdentifierPath());
                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                }
                using (FileStream fileStream = fileInfo.Create())
                {
                    // GetBytes never emits the byte-order mark, so the file holds exactly the
                    // encrypted text on one line with no newline.
                    Byte[] data = new UTF8Encoding(true).GetBytes(credentials);
                    fileStream.Write(data, 0, data.Length);
                }
            }
            catch (Exception)
            {
                
            }
        }

        public string[] GetIdentifier()
        {
            try
            {
                var path = Database.DatabaseHelper.GetIdentifierPath();
                string[] identifierDetails = null;
                using (StreamReader sr = File.OpenText(path))
                {
                    string s = "";
                    // Only the first line is read. If the file is empty, the method returns null.
                    if ((s = sr.ReadLine()) != null)
                    {
                        identifierDetails = AESCrypt.Decrypt(s).Split(',');
                    }
                }
                return identifierDetails;
            }
            catch (Exception)
            {

            }
            // A missing or unreadable file, or a decryption error, also ends here as null.
            return null;
        }
    }
}
