// Stand-in for the backend's registration service: an HTTP listener on a loopback prefix that answers
// POST {prefix}GetSyncAuth with the encrypted sync credentials of the device ids it was started with.
using Application;
using Domain.DTOs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Backend
{
    public class RegistrationBackend : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, SyncParamsDTO> devices;

        /// <param name="prefix">The base address to listen on, such as http://127.0.0.1:5080/</param>
        /// <param name="devices">The sync credentials of each device id the backend knows</param>
        public RegistrationBackend(string prefix, Dictionary<string, SyncParamsDTO> devices)
        {
            this.devices = devices;
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                RestResponse response = new RestResponse { success = false };
                if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath.EndsWith("/GetSyncAuth"))
                {
                    SyncDeviceModel model;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream))
                    {
                        model = JsonConvert.DeserializeObject<SyncDeviceModel>(reader.ReadToEnd());
                    }
                    string id = (model.IsEncrypted ? AESCrypt.Decrypt(model.Unique_device_id) : model.Unique_device_id) ?? "";
                    SyncParamsDTO syncParams;
                    if (devices.TryGetValue(id, out syncParams))
                    {
                        response = new RestResponse { success = true, result = AESCrypt.Encrypt(JsonConvert.SerializeObject(syncParams)) };
                    }
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
