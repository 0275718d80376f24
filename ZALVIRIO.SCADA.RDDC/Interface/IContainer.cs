/*
 * Exposes a redundancy session and its monitor data; ServiceManager implements it.
 */
using ZALVIRIO.SCADA.RDDC.Model;

namespace ZALVIRIO.SCADA.RDDC.Interface
{
    /// <summary>
    /// 冗余运行环境：会话与监视数据
    /// </summary>
    public interface IContainer
    {
        RddcSession RddcSession { get; }

        RDDCMonitor Monitor { get; }
    }
}
