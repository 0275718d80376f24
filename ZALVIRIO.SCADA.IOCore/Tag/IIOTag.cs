using ZALVIRIO.SCADA.Common;

namespace ZALVIRIO.SCADA.IOCore.Tag
{
    /// <summary>
    /// IO变量：设备采集的变量
    /// </summary>
    public interface IIOTag : ITag
    {
    }
}
