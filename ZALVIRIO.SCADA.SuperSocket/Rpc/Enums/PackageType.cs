namespace ZALVIRIO.SCADA.SuperSocket.Rpc.Enums
{
    /// <summary>
    /// 数据包类型。每个数据包：[长度:4][类型:1][编号:4][内容]，长度与编号为小端整数
    /// </summary>
    public enum PackageType : byte
    {
        /// <summary>
        /// 普通消息（SocketMessage.Body）
        /// </summary>
        Message = 0,

        /// <summary>
        /// RPC 请求（RpcPara 的 JSON），编号由客户端分配
        /// </summary>
        Request = 1,

        /// <summary>
        /// RPC 应答（Response 的 JSON），编号与请求相同
        /// </summary>
        Response = 2,

        /// <summary>
        /// 心跳，无内容
        /// </summary>
        HeartBeat = 3
    }
}
