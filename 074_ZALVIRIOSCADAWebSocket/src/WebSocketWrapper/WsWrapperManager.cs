/*
 * Tracks the online clients and handles their traffic: the server calls NewSocket on connect,
 * NewMessage for each text message and CloseSocket on close. GetAllSession returns a snapshot of
 * the connected wrappers.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using Timer = System.Threading.Timer;

namespace ZALVIRIO.SCADA.WebSocket.WebSocketWrapper
{
    /// <summary>
    /// WebSocketWrapper管理器
    /// </summary>
    public class WsWrapperManager
    {
        /// <summary>
        /// Online Sessions
        /// </summary>
        private ConcurrentDictionary<WsWrapper, object> _onlineSessions = new ConcurrentDictionary<WsWrapper, object>();

        public WsWrapperManager()
        {
        }

        #region Socket


        /// <summary>
        /// 当有新的Socket 连接
        /// </summary>
        /// <param name="wsWrapper"></param>
        public void NewSocket(WsWrapper wsWrapper)
        {
            // The dictionary serves as a set; its values are always null, and a duplicate wrapper
            // is ignored.
            _onlineSessions.TryAdd(wsWrapper, null);
        }

        /// <summary>
        /// 当 Socket 关闭
        /// </summary>
        /// <param name="wsWrapper"></param>
        public void CloseSocket(WsWrapper wsWrapper)
        {
            object obj;
            _onlineSessions.TryRemove(wsWrapper, out obj);
            wsWrapper.Stop();
        }

        public void NewMessage(WsWrapper wsWrapper, string message)
        {
            // Echoes the received text back to the same client.
            wsWrapper.Send(message);
        }

        public List<WsWrapper> GetAllSession()
        {
            // Returns a copy, so callers can iterate it while clients connect or disconnect.
            return _onlineSessions.Keys.ToList();
        }

        #endregion
    }
}
