/*
 * Adapts a SuperSocket session to the MELLARIAWebSocket abstraction, passing connection state and
 * outgoing text straight through to that session.
 */
using ZALVIRIO.SCADA.WebSocket.Common;
using SuperSocket.WebSocket;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.WebSocket.WebSocketWrapper.SuperSocketWs
{
    /// <summary>
    /// 基于 Super Socket 实现的 WebSocket
    /// </summary>
    public class SuperSocketWebSocket : MELLARIAWebSocket
    {
        private readonly WebSocketSession _session;

        /// <summary>
        /// The server creates one adapter per session when that session connects.
        /// </summary>
        public SuperSocketWebSocket(WebSocketSession session)
        {
            _session = session;
        }

        public override bool Connected => _session.Connected;

        public override void Send(string message)
        {
            _session.Send(message);
        }
    }
}
