namespace ZALVIRIO.SCADA.Common.PlugIn
{
    /// <summary>
    /// 运行时模块服务
    /// </summary>
    public interface IRunner : IPlugIn, IController, IPersistence
    {
    }
}
