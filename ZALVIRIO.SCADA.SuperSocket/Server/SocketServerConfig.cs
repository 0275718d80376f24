namespace ZALVIRIO.SCADA.SuperSocket.Server
{
    /// <summary>
    /// Socket 服务端配置
    /// </summary>
    public class SocketServerConfig
    {
        /// <summary>
        /// 监听端口（所有网卡）
        /// </summary>
        public int ListenPort { get; set; }

        /// <summary>
        /// 启用后服务端定时向每个连接发送心跳，发送失败的连接被关闭
        /// </summary>
        public bool IsEnableHeartBeat { get; set; }

        /// <summary>
        /// 最大连接数，超出的新连接被关闭
        /// </summary>
        public int MaxConnectionNumber { get; set; } = 100;
    }
}
