/*
 * Queries the IOT platform's model search endpoint synchronously over one shared HttpClient.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.IOTService.Helper
{
    /// <summary>
    /// IOT平台的Web接口
    /// </summary>
    public static class DtoApi
    {
        /// <summary>
        /// One static client serves every call. The 10-second timeout ends a stalled request with
        /// an exception, which GetEntities logs.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// 平台地址（TargetServerConfig.IOTServerAddress）
        /// </summary>
        public static string ServerAddress { get; set; }

        /// <summary>
        /// 查询平台上的模型；地址未设或请求失败时为null
        /// </summary>
        public static ResponseDto<PageDto<EntityEto>> GetEntities(ModelsRequestDto request)
        {
            if (string.IsNullOrEmpty(ServerAddress))
            {
                return null;
            }
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                // TrimEnd stops a configured trailing slash from doubling before the path. The
                // call blocks the calling thread until the response arrives.
                var response = Client.PostAsync(ServerAddress.TrimEnd('/') + "/api/models/search", content).GetAwaiter().GetResult();
                // The body is deserialized whatever the HTTP status is; a body that isn't valid
                // JSON throws into the catch.
                return JsonConvert.DeserializeObject<ResponseDto<PageDto<EntityEto>>>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                return null;
            }
        }
    }
}
