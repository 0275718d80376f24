/*
 * Server host modes; GetInstance picks Design or Run.
 */
namespace ZALVIRIO.SCADA.Server
{
    /// <summary>
    /// 服务宿主运行方式
    /// </summary>
    public enum RunMode
    {
        Design,
        Run,
        Monitor
    }
}
