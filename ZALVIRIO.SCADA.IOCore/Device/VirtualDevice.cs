namespace ZALVIRIO.SCADA.IOCore.Device
{
    /// <summary>
    /// 虚拟设备：不连接实际设备
    /// </summary>
    public class VirtualDevice : BaseDevice
    {
    }
}
