/*
 * Serializable settings for the self-hosted Web API: disabled by default, port 7682, the local
 * IPv4 address from AddressIPUtil, and formatter name "Json".
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Object;
using System.Web.Http;

namespace ZALVIRIO.SCADA.Log.WebAPI
{
    public class WebApiConfig : BaseObject
    {
        public override string ClassType
        {
            // Type name plus assembly module name; assignments are ignored.
            get { return typeof(WebApiConfig).FullName + "," + typeof(WebApiConfig).Assembly.ManifestModule.Name; }
            set { }
        }
        public bool IsEnable { get; set; }
        public int Port { get; set; } = 7682;
        public string Ip { get; set; } = AddressIPUtil.GetLocalIPV4();
        public string Formatter { get; set; } = "Json";
    }
}
