/*
 * One decoded package; Type and Id are internal and filled by Package.ReadAsync, so callers
 * outside the library see only Datas.
 */
using ZALVIRIO.SCADA.SuperSocket.Rpc.Enums;

namespace ZALVIRIO.SCADA.SuperSocket.Message
{
    /// <summary>
    /// 收到的一个数据包；Datas 为对端发送的内容（如 SocketMessage.Body）
    /// </summary>
    public class AppMessage
    {
        internal PackageType Type { get; set; }

        internal int Id { get; set; }

        public byte[] Datas { get; set; }
    }
}
