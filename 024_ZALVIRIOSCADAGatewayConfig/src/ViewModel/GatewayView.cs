/*
 * Declares two plain enums whose members take default values starting at zero.
 */
namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public enum WorkStatus
    {
        Running,
        NotStart,
        Disconnected,
        Reconnecting
    }

    public enum StatusString
    {
        已订阅,
        未订阅
    }
}
