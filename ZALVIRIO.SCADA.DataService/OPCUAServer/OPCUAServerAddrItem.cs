namespace ZALVIRIO.SCADA.DataService.OPCUAServer
{
    /// <summary>
    /// OPCUA 服务端点位；DataType 为 TypeCode 名
    /// </summary>
    public class OPCUAServerAddrItem : TopicItem
    {
        public string DataType { get; set; } = "String";
    }
}
