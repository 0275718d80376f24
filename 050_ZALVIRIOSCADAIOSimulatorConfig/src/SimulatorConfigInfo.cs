using ZALVIRIO.SCADA.IOCore;

namespace ZALVIRIO.SCADA.IO.SimulatorConfig
{
    /// <summary>
    /// 协议配置信息类
    /// </summary>
    public class SimulatorConfigInfo : ZALVIRIO.SCADA.IOConfig.DeviceConfigInfo
    {
        /// <summary>
        /// 测点配置界面类型名称
        /// </summary>
        public override string IOTagConfigType { get; set; }
        /// <summary>
        /// 本地通道配置界面类型名称
        /// </summary>
        public override string LocalChannelType { get; set; }
        /// <summary>
        /// 远程通道配置界面类型名称
        /// </summary>
        public override string RemoteChannelType { get; set; }
        /// <summary>
        /// 设备配置界面类型名称
        /// </summary>
        public override string ProtocolType { get; set; } = "ZALVIRIO.SCADA.IO.SimulatorConfig.SimulatorConfigView,ZALVIRIO.SCADA.IO.SimulatorConfig.dll";
    }
}
