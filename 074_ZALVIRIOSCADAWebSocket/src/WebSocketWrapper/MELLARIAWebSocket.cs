using ZALVIRIO.SCADA.WebSocket.WebSocketWrapper.SuperSocketWs;

namespace ZALVIRIO.SCADA.WebSocket.WebSocketWrapper
{
    /// <summary>
    /// Dotnet Web Socket 封装接口
    /// </summary>
    public abstract class MELLARIAWebSocket
    {
        /// <summary>
        /// 判断WebSocket是否可用
        /// </summary>
        public abstract bool Connected { get; }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="message"></param>
        public abstract void Send(string message);
    }
}
