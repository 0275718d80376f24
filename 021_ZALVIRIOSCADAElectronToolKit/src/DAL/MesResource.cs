/*
 * Wraps the MES HTTP service. Each query builds a MesRequest for ScadaApiController with
 * organisation 1 and sends it through PushDataToMes with the current ticket; it returns Result
 * only when the reply reports success. The ticket is instance state that only RefreshMesTick sets,
 * so requests sent before a successful login carry a null ticket. Failures are logged and become
 * empty lists for the list queries and null for IsMesStop, so callers cannot tell an empty answer
 * from a failed call.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.ElectronToolKit.Model;

namespace ZALVIRIO.SCADA.ElectronToolKit.DAL
{
    /// <summary>
    /// MES接口：每次调用都以Json POST到服务地址；RefreshMesTick登录得到的Ticket随之后的请求发送。
    /// 组织、车间、产线和设备的查询在登录前也会调用（配置界面）。
    /// </summary>
    public class MesResource
    {
        private const string ApiType = "ScadaApiController";
        private const int InvOrgId = 1;
        /// <summary>
        /// One HttpClient serves all instances, with a 30-second limit per request; a timeout
        /// throws and is caught in Post.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string _url;
        /// <summary>
        /// Only RefreshMesTick writes this field; PushDataToMes copies it into every outgoing
        /// request.
        /// </summary>
        private string _ticket;

        public MesResource(string url)
        {
            _url = url;
        }

        public List<OrgInfo> GetOrg()
        {
            return Call<List<OrgInfo>>("GetOrg") ?? new List<OrgInfo>();
        }

        public List<ScadaWorkShopInfo> GetWorkShop(double orgId)
        {
            // Each argument is its own one-property object; for example, orgId 3 is serialized as
            // {"orgId":3.0} because the parameter is a double.
            return Call<List<ScadaWorkShopInfo>>("GetWorkShop", new { orgId }) ?? new List<ScadaWorkShopInfo>();
        }

        public List<ScadaWipResourceInfo> GetWipResource(double orgId, double workShopId)
        {
            return Call<List<ScadaWipResourceInfo>>("GetWipResource", new { orgId }, new { workShopId }) ?? new List<ScadaWipResourceInfo>();
        }

        /// <summary>
        /// 产线上的设备
        /// </summary>
        public List<ScadaEquipInfo> GetDevice(double orgId, double lineId)
        {
            return Call<List<ScadaEquipInfo>>("GetEquip", new { orgId }, new { lineId }) ?? new List<ScadaEquipInfo>();
        }

        /// <summary>
        /// 发送请求（带上当前Ticket），返回MES的应答，调用失败时为null
        /// </summary>
        public MesResponse<T> PushDataToMes<T>(MesRequest request)
        {
            // A request with a null Context gets a new one so that the ticket can be set; any
            // ticket the caller had put in is overwritten.
            request.Context = request.Context ?? new MesResponseContext();
            request.Context.Ticket = _ticket;
            return Post<MesResponse<T>>(request);
        }

        /// <summary>
        /// 登录MES，Ticket在应答的Context中；失败时保留原Ticket
        /// </summary>
        public void RefreshMesTick(string userName, string passWord)
        {
            var request = new MesRequest
            {
                ApiType = "AuthenticationController",
                Method = "Login",
                Parameters = new List<object> { new { ID = userName }, new { Psw = passWord } },
                Context = new MesResponseContext { InvOrgId = InvOrgId }
            };
            var response = Post<MesResponse<object>>(request);
            // A successful reply is not enough on its own: it must also carry a non-empty ticket,
            // otherwise the old ticket stays.
            if (response != null && response.Success && !string.IsNullOrEmpty(response.Context?.Ticket))
            {
                _ticket = response.Context.Ticket;
            }
            else
            {
                // response is null after a failed Post, so its message is read with ?. and logs as
                // empty in that case.
                Logger.Warn("MES登录失败:" + response?.Message);
            }
        }

        /// <summary>
        /// MES是否要求设备停机；查询失败时为null
        /// </summary>
        public bool? IsMesStop(string deviceId)
        {
            var status = Call<MesDeviceStopStatus>("GetDeviceStopStatus", new { deviceCode = deviceId });
            // A status with IsSucess false is treated the same as a failed call.
            if (status == null || !status.IsSucess)
            {
                return null;
            }
            return status.IsStop;
        }

        /// <summary>
        /// Shared path of the queries: returns Result on success; otherwise logs the method name
        /// and MES message and returns default(T), which is null for the list and status types used
        /// here.
        /// </summary>
        private T Call<T>(string method, params object[] parameters)
        {
            var request = new MesRequest
            {
                ApiType = ApiType,
                Method = method,
                Parameters = new List<object>(parameters),
                Context = new MesResponseContext { InvOrgId = InvOrgId }
            };
            var response = PushDataToMes<T>(request);
            if (response != null && response.Success)
            {
                return response.Result;
            }
            Logger.Warn("MES " + method + " 调用失败:" + response?.Message);
            return default(T);
        }

        /// <summary>
        /// 连接失败、非2xx应答或应答不是Json时返回default
        /// </summary>
        private TResponse Post<TResponse>(MesRequest request)
        {
            try
            {
                using (var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"))
                using (var response = Client.PostAsync(_url, content).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.Warn("MES调用失败:" + _url + "," + (int)response.StatusCode);
                        return default(TResponse);
                    }
                    // A body that does not parse as JSON throws and lands in the catch below,
                    // which logs it and returns default.
                    return JsonConvert.DeserializeObject<TResponse>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("MES调用失败:" + _url + "," + ex.Message);
                return default(TResponse);
            }
        }
    }
}
