/*
 * Runs the gateway as a single process-wide instance. Start loads the config, builds the service,
 * and listens for RPC on Config.Port. It then starts the file transfer server and the finder, asks
 * the service to start the runner, and arms a timer that calls CheckRunner every WatchInterval.
 * Start and Stop take the same static lock, so they never interleave, and a non-null _server marks
 * a started gateway.
 */
using System;
using System.Threading;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.SuperSocket.Rpc;
using ZALVIRIO.SCADA.SuperSocket.Server;

namespace ZALVIRIO.SCADA.Gateway
{
    /// <summary>
    /// 网关服务：在配置的端口上应答组态工具的远程调用，启动时运行启动工程，并看护运行程序
    /// </summary>
    public class GatewayServiceManager
    {
        /// <summary>
        /// Milliseconds, used as both the first delay and the repeat period of the watchdog timer.
        /// </summary>
        private const int WatchInterval = 5000;
        private static readonly object SyncRoot = new object();
        private static GatewayServiceManager _instance;
        private RpcServer _server;
        private GatewayFinder _finder;
        private FileTransferServer _transferServer;
        private Timer _watchdog;

        private GatewayServiceManager()
        {
        }

        public static GatewayServiceManager GetInstance()
        {
            lock (SyncRoot)
            {
                // Created lazily under the lock, so concurrent first calls still share one
                // instance.
                return _instance ?? (_instance = new GatewayServiceManager());
            }
        }

        public GatewayConfig Config { get; private set; }

        public GatewayService Service { get; private set; }

        /// <summary>
        /// Listens on Config.Port (throws when the port is taken) and starts the startup project
        /// when one is set (refused while the gateway is not authorized).
        /// </summary>
        public void Start()
        {
            lock (SyncRoot)
            {
                // _server is assigned only after listening succeeds, so a Start that threw can be
                // called again.
                if (_server != null)
                {
                    return;
                }
                // The config is reloaded on every Start, so Stop followed by Start picks up edited
                // settings.
                Config = GatewayConfig.Load();
                Service = new GatewayService(Config);
                var server = new RpcServer(new SocketServerConfig { ListenPort = Config.Port }, Service);
                if (!server.Start())
                {
                    throw new InvalidOperationException("网关服务端口被占用：" + Config.Port);
                }
                _server = server;
                Logger.Info("网关服务已启动，端口 " + Config.Port);
                // 组态工具上传工程、升级包到 Temp 下的目录，下载 Output 下的压缩包
                _transferServer = new FileTransferServer(Config.TransferPort,
                    new[] { GatewayService.DownloadDir, GatewayService.UpdateDir }, new[] { GatewayService.Str_OutputBaseDir });
                _transferServer.Start();
                _finder = new GatewayFinder(Config.Port);
                _finder.Start();
                // A failed runner start is only logged; the gateway keeps answering remote calls.
                var result = Service.StartRunner();
                if (!result.IsSuccess)
                {
                    Logger.Warn(result.ErrorMsg);
                }
                // The timer is created last, so Watch never runs before Service and the servers
                // exist.
                _watchdog = new Timer(_ => Watch(), null, WatchInterval, WatchInterval);
            }
        }

        public void Stop()
        {
            lock (SyncRoot)
            {
                // The timer is disposed first, so no new checks are scheduled while the servers
                // and the project shut down.
                _watchdog?.Dispose();
                _watchdog = null;
                _server?.Stop();
                _server = null;
                _finder?.Stop();
                _finder = null;
                _transferServer?.Stop();
                _transferServer = null;
                // Service itself is kept, so Config and Service stay readable after Stop.
                Service?.StopProject();
            }
        }

        private void Watch()
        {
            try
            {
                Service.CheckRunner();
            }
            catch (Exception ex)
            {
                // Exceptions are logged here because an exception escaping a timer callback would
                // end the process.
                Logger.WarnException(ex);
            }
        }
    }
}
