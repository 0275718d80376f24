/*
 * Calls a parameterless SOAP 1.1 operation each cycle and feeds its result to EAPContent.Update.
 * The Url is split at its last slash into endpoint and operation name, the envelope and SOAPAction
 * header are built from those, and the reply is unwrapped down to the operation's result element.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.EAP.WebService
{
    /// <summary>
    /// Web Service 报文设备：请求地址（Url）为服务地址加操作名（如 http://host/Service.asmx/GetData），
    /// 每个周期向服务地址发 SOAP 1.1 请求调用该无参操作（命名空间 http://tempuri.org/），
    /// 应答中操作结果的文本按 ContentType 取值到变量（见 EAPContent）；请求失败或 SOAP Fault 时重连
    /// </summary>
    public class WebServiceDevice : BaseDevice
    {
        private const string Namespace = "http://tempuri.org/";
        private HttpClient _http;

        public WebServiceDevice()
        {
            ProtocolConfig = new WebServiceConfig();
        }

        private WebServiceConfig Config
        {
            get { return ProtocolConfig as WebServiceConfig ?? new WebServiceConfig(); }
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            _http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(Timeout > 0 ? Timeout : 3000) };
            return true;
        }

        protected override void Disconnect()
        {
            _http?.Dispose();
            _http = null;
        }

        protected override bool ReadTags()
        {
            var at = Config.Url.LastIndexOf('/');
            var operation = Config.Url[(at + 1)..];
            var envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
                + operation + " xmlns=\"" + Namespace + "\" /></soap:Body></soap:Envelope>";
            var request = new HttpRequestMessage(HttpMethod.Post, Config.Url[..at]) { Content = new StringContent(envelope, Encoding.UTF8, "text/xml") };
            request.Headers.Add("SOAPAction", "\"" + Namespace + operation + "\"");
            using (var response = _http.Send(request))
            {
                // A non-success HTTP status throws here, before the body is parsed.
                response.EnsureSuccessStatusCode();
                var body = XDocument.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()).Descendants().First(e => e.Name.LocalName == "Body");
                // A fault reply has no GetDataResponse element, so First throws; otherwise its
                // first child, such as GetDataResult, holds the result.
                var result = body.Elements().First(e => e.Name.LocalName == operation + "Response").Elements().First();
                // A result with child elements passes its first child's XML, suited to the Xml
                // content type; a plain result passes its text.
                EAPContent.Update(IoTags, Config.ContentType, result.HasElements ? result.Elements().First().ToString() : result.Value);
            }
            return true;
        }
    }
}
