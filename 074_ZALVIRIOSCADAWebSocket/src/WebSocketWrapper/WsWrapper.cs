/*
 * Wraps one MELLARIAWebSocket so the manager and server can track clients apart from the socket
 * implementation; Send forwards text to it.
 */
namespace ZALVIRIO.SCADA.WebSocket.WebSocketWrapper
{
    /// <summary>
    /// 封装WebSocket
    /// </summary>
    public class WsWrapper
    {

        #region Construct

        public WsWrapper(MELLARIAWebSocket session)
        {
            MELLARIAWebSocket = session;
        }

        #endregion

        #region Property

        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        public MELLARIAWebSocket MELLARIAWebSocket { get; private set; }

        #endregion

        public void Start()
        {
        }

        public void Send(string message)
        {
            MELLARIAWebSocket.Send(message);
        }

        public void Stop()
        {
        }

    }
}
