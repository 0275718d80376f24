namespace ZALVIRIO.SCADA.SuperSocket.Message
{
    /// <summary>
    /// 发送给对端的消息，对端以 AppMessage.Datas 收到 Body
    /// </summary>
    public class SocketMessage
    {
        public byte[] Body { get; set; }
    }
}
