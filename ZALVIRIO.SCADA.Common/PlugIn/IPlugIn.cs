using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Common.PlugIn
{
    /// <summary>
    /// 工程模块，以 Name 为键
    /// </summary>
    public interface IPlugIn : IBaseObject
    {
    }
}
