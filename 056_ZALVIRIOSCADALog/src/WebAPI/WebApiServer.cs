/*
 * Self-hosts the log Web API over HTTP at the configured IP and port, with controller/action
 * routes, JSON formatting and a CorsHandler. Start and Stop toggle _isStart. Start returns true
 * without doing anything while already running, and returns false without starting when the config
 * is disabled.
 */
using System;
using System.Web.Http;
using System.Web.Http.SelfHost;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Log.WebAPI
{
    public class WebApiServer : BaseObject
    {
        private WebApiConfig _linkConfig;
        private HttpSelfHostServer _server;
        private HttpSelfHostConfiguration _config;
        private bool _isStart = false;
        public override string ClassType
        {
            get { return typeof(WebApiServer).FullName + "," + typeof(WebApiServer).Assembly.ManifestModule.Name; }
            set { }
        }

        public WebApiConfig WebApiConfig
        {
            get { return _linkConfig; }
            set { _linkConfig = value; }
        }
        /// <summary>
        /// Not serialized. It lazily creates a default, disabled config when none has been
        /// assigned, so Start never reads a null config.
        /// </summary>
        [JsonIgnore]
        internal WebApiConfig Config
        {
            get
            {
                return _linkConfig ?? (_linkConfig = new WebApiConfig());
            }
        }
        public WebApiServer()
        {
            this.Name = "LogServiceApiServer";
        }

        public bool Init()
        {
            return true;
        }

        public bool Start()
        {
            try
            {
                if (!Config.IsEnable) return false;
                if (_isStart)
                {
                    return true;
                }
                string ip = Config.Ip;
                var webUrl = $"http://{ip}:{Config.Port}";
                Logger.Info(webUrl);
                _config = new HttpSelfHostConfiguration(webUrl)
                {
                    MaxBufferSize = 6553600,
                    MaxReceivedMessageSize = 6553600
                };
                _config.Formatters[0] = _config.Formatters.JsonFormatter;
                // A URL such as /LogRecord/Query reaches LogRecordController.Query.
                _config.Routes.MapHttpRoute(
                       "default", "{controller}/{Action}");
                _config.MessageHandlers.Add(new CorsHandler());
                _server = new HttpSelfHostServer(_config);
                // Blocks until the listener is open, so a failure to bind lands in the catch and
                // Start returns false.
                _server.OpenAsync().Wait();
                _isStart = true;

            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex);
                _isStart = false;
            }
            return _isStart;
        }

        /// <summary>
        /// Waits up to two seconds for the close, then disposes the server and configuration.
        /// Returns false once stopped.
        /// </summary>
        public bool Stop()
        {
            try
            {
                if (_server != null)
                {
                    _server.CloseAsync().Wait(2000);
                    _server.Dispose();
                    _server = null;
                }
                if (_config != null)
                {
                    _config.Dispose();
                    _config = null;
                }
                _isStart = false;
            }
            catch { }
            return _isStart;
        }

        public bool Exit()
        {
            return true;
        }
    }
}
