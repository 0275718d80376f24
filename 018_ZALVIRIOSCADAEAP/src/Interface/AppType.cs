namespace ZALVIRIO.SCADA.EAP.Interface
{
    /// <summary>
    /// EAP应用类型
    /// </summary>
    public enum AppType
    {
        Server,
        Client
    }
}
