/*
 * Configuration record for the protocol converter device, giving the assembly-qualified type names
 * of the protocol settings view and of the tag configuration browser.
 */
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.SolvaLor
{
    /// <summary>
    /// 可编程协议转换器配置信息
    /// </summary>
    public class SolvaLorInfo : DeviceConfigInfo
    {
        public override string LocalChannelType { get; set; }
        public override string RemoteChannelType { get; set; }
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.SolvaLor.SolvaLorView,ZALVIRIO.SCADA.IO.SolvaLor.dll";
        public override string IOTagConfigType { get; set; } = "ZALVIRIO.SCADA.IO.SolvaLor.CaldaZaDownloaderBrowserView,ZALVIRIO.SCADA.IO.SolvaLor.dll";


    }
}
