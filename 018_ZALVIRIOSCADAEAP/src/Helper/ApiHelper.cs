/*
 * Sends a synchronous JSON POST and reads a typed JSON reply. The shared HttpClient has its own
 * timeout turned off, so the only time limit is the token built from the timeout argument, and
 * that token covers both sending the request and reading the body. Every failure is logged as a
 * warning and returns default(T), so a caller cannot tell a failed call from a reply that
 * deserializes to default.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.EAP.Helper
{
    /// <summary>
    /// Http接口调用
    /// </summary>
    public static class ApiHelper
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// 以Json POST body 到 url，把应答的Json读成T；超时（毫秒）、连接失败、非2xx应答或应答读不成T时返回default
        /// </summary>
        public static T Post<T>(string url, object body, int timeout)
        {
            try
            {
                // The timeout is in milliseconds; for example, 3000 cancels after three seconds,
                // and the resulting exception is caught below like any other failure.
                using (var cts = new CancellationTokenSource(timeout))
                using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    using (var response = Client.Send(request, cts.Token))
                    {
                        // A non-2xx status is logged with its numeric code, and the body is not
                        // read.
                        if (!response.IsSuccessStatusCode)
                        {
                            Logger.Warn("接口调用失败:" + url + "," + (int)response.StatusCode);
                            return default(T);
                        }
                        using (var reader = new StreamReader(response.Content.ReadAsStream(cts.Token), Encoding.UTF8))
                        {
                            return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("接口调用失败:" + url + "," + ex.Message);
                return default(T);
            }
        }
    }
}
