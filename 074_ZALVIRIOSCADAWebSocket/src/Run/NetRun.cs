/*
 * Runs the WebSocket service: Start builds a server bound to the shared wrapper manager and
 * configuration and starts it, and Stop stops the server that Start last built.
 */
using System.Collections.Concurrent;
using ZALVIRIO.SCADA.WebSocket.Common;
using ZALVIRIO.SCADA.WebSocket.Interfaces;
using ZALVIRIO.SCADA.WebSocket.WebSocketWrapper;
using ZALVIRIO.SCADA.WebSocket.WebSocketWrapper.SuperSocketWs;
using SuperSocket.WebSocket;
using ZALVIRIO.SCADA.Common.Log;
using SuperSocket.SocketBase.Protocol;

namespace ZALVIRIO.SCADA.WebSocket.Run
{
    public class NetRun : MELLARIAService
    {
        private WsWrapperManager _wsWrapperManager;
        private SuperSocketWsServer _webSocketServer;
        private readonly WsConfig _config;

        public NetRun(WsWrapperManager wsWrapperManager, WsConfig config)
        {
            _config = config;
            _wsWrapperManager = wsWrapperManager;
        }

        public void Start()
        {
            // The port is read from the configuration during Start, so it must be set before Start
            // is called.
            _webSocketServer = new SuperSocketWsServer(_wsWrapperManager)
            {
                WsConfig = _config
            };
            _webSocketServer.Start();
        }

        public void Stop()
        {
            // The null check lets Stop be called before Start without throwing.
            _webSocketServer?.Stop();
        }
    }
}
