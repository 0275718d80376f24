/*
 * Gets EAP text over HTTP in a mode chosen at Connect: Poll creates an HttpClient that ReadTags
 * uses for a GET each cycle, while Push starts an HttpListener whose background loop stores each
 * posted body in _pushed for the next ReadTags to consume. Either way the text goes to
 * EAPContent.Update.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.EAP.Webapi
{
    /// <summary>
    /// Web API 报文设备：请求模式 Poll 时每个周期 GET 请求地址（Url），Push 时在 Url 上监听（HttpListener 前缀）设备 POST 来的报文，
    /// 报文按 ContentType 取值到变量（见 EAPContent）；请求失败时重连，Push 没有新报文时变量保持
    /// </summary>
    public class WebApiDevice : BaseDevice
    {
        private HttpClient _http;
        private HttpListener _listener;
        private string _pushed;

        public WebApiDevice()
        {
            ProtocolConfig = new WebApiConfig();
        }

        private WebApiConfig Config
        {
            get { return ProtocolConfig as WebApiConfig ?? new WebApiConfig(); }
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            if (Config.UpdateType == UpdateType.Poll)
            {
                _http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(Timeout > 0 ? Timeout : 3000) };
                return true;
            }
            _listener = new HttpListener();
            // HttpListener prefixes must end with a slash, so one is added when Url lacks it.
            _listener.Prefixes.Add(Config.Url.EndsWith("/") ? Config.Url : Config.Url + "/");
            _listener.Start();
            Listen(_listener);
            return true;
        }

        private async void Listen(HttpListener listener)
        {
            try
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                    {
                        // Each request body overwrites the previous one, so only the latest body
                        // posted between two cycles is used.
                        _pushed = reader.ReadToEnd();
                    }
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // 停止监听
            }
        }

        protected override void Disconnect()
        {
            _http?.Dispose();
            _http = null;
            _listener?.Close();
            _listener = null;
        }

        protected override bool ReadTags()
        {
            // Exchange takes the pushed body and clears it in one step, so each body is applied
            // once; in Poll mode a failed or non-success GET throws out of ReadTags.
            var text = Config.UpdateType == UpdateType.Poll ? _http.GetStringAsync(Config.Url).GetAwaiter().GetResult() : Interlocked.Exchange(ref _pushed, null);
            if (text != null)
            {
                EAPContent.Update(IoTags, Config.ContentType, text);
            }
            return true;
        }
    }
}
