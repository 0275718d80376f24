namespace HMIServer.Models
{
    /// <summary>
    /// 数据源连接类型
    /// </summary>
    public enum ConnectType
    {
        Static,
        Dynamic
    }
}
