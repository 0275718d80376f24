using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IOConfig.ViewModel.SelectMesDevice;

namespace ZALVIRIO.SCADA.Resource.System
{
    /// <summary>
    /// MES服务的设备查询：以Json POST到服务地址（ScadaApiController.GetEquip），失败时为空列表
    /// </summary>
    public class MesResource
    {
        /// <summary>
        /// One client shared by all instances; the 30-second timeout covers the whole request.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string _url;

        public MesResource(string url)
        {
            _url = url;
        }

        public List<MesDevice> GetMesDevices()
        {
            var request = new
            {
                ApiType = "ScadaApiController",
                Method = "GetEquip",
                Parameters = new List<object>(),
                Context = new { InvOrgId = 1 }
            };
            try
            {
                // Waits synchronously, blocking the calling thread for up to the timeout.
                using (var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"))
                using (var response = Client.PostAsync(_url, content).GetAwaiter().GetResult())
                {
                    // Parsed before the status check, so a body that is not JSON throws and ends
                    // in the catch below.
                    var json = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                    // HTTP success, Success true and an array Result are all required.
                    if (response.IsSuccessStatusCode && json.Value<bool?>("Success") == true && json["Result"] is JArray result)
                    {
                        return result.ToObject<List<MesDevice>>();
                    }
                    Logger.Warn("MES GetEquip 调用失败:" + json.Value<string>("Message"));
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("MES调用失败:" + _url + "," + ex.Message);
            }
            // Any failure returns an empty list, the same as when no devices are found.
            return new List<MesDevice>();
        }
    }
}
