using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.SuperSocket.Rpc;
using ZALVIRIO.SCADA.SuperSocket.Server;

namespace ZALVIRIO.SCADA.NetService.Helper
{
    /// <summary>
    /// 向其他节点的网络服务提供本工程的数据接口（ApiService）
    /// </summary>
    public class SocketApiServer
    {
        private RpcServer _server;
        private ApiService _service;

        /// <summary>
        /// Listens on the NetServerConfig port of the project's net server (7674 without one).
        /// Returns false when the port cannot be used.
        /// </summary>
        public bool Start()
        {
            if (_server != null)
            {
                return true;
            }
            var netServer = ServerHostManager.GetServerHost().Project?.PlugIns.OfType<NetServer>().FirstOrDefault();
            var port = netServer?.NetServiceGroup?.NetServerConfig.Port ?? 7674;
            _service = new ApiService();
            var server = new RpcServer(new SocketServerConfig { ListenPort = port }, _service);
            if (!server.Start())
            {
                return false;
            }
            _server = server;
            return true;
        }

        /// <summary>
        /// Frees the port and drops every subscription.
        /// </summary>
        public void Stop()
        {
            _server?.Stop();
            _server = null;
            _service?.Close();
        }
    }
}
