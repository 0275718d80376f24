/*
 * Runs redundancy communication between two nodes. Start opens an RPC server on the local port,
 * with PeerService answering heartbeat and switch calls. If a remote IP is set, Start also creates
 * a client and a one-shot timer that sends a heartbeat and re-arms itself a second later. Each
 * heartbeat result sets the session's Running flag, which Connected reports. A manual switch asks
 * the peer to switch before switching locally. _syncRoot orders Start, Stop and the end of each
 * heartbeat, so a heartbeat that finishes after Stop neither re-arms the timer nor reopens the
 * session.
 */
using System;
using System.Linq;
using System.Threading;
using ZALVIRIO.SCADA.RDDC.Common;
using ZALVIRIO.SCADA.RDDC.Interface;
using ZALVIRIO.SCADA.RDDC.Model;
using ZALVIRIO.SCADA.SuperSocket.Rpc;
using ZALVIRIO.SCADA.SuperSocket.Server;

namespace ZALVIRIO.SCADA.RDDC
{
    /// <summary>
    /// 冗余服务管理：在本机端口上应答对端，每秒向对端发心跳；心跳成功即与对端连接。手动切换时对端与本机同时主备互换
    /// </summary>
    public class ServiceManager : IContainer
    {
        /// <summary>
        /// These strings equal the names of PeerService's methods.
        /// </summary>
        public const string HeartBeatMethod = "RddcHeartBeat";
        public const string SwitchMethod = "RddcSwitch";

        private const int HeartBeatInterval = 1000;

        private readonly RedundancyServer _server;
        private readonly object _syncRoot = new object();
        private RpcServer _rpcServer;
        private RpcClient _rpcClient;
        private Timer _heartBeat;

        public ServiceManager(RedundancyServer server)
        {
            _server = server;
            // The local host name is set once, at construction.
            Monitor.LocalHostName = Environment.MachineName;
        }

        public RddcSession RddcSession { get; } = new RddcSession();

        public RDDCMonitor Monitor { get; } = new RDDCMonitor();

        /// <summary>
        /// 冗余已启用且模块在运行
        /// </summary>
        public bool Running
        {
            // Unlike Connected, this is true whenever redundancy is enabled and the module runs,
            // even with no peer answering.
            get { return _server.IsRunning && _server.Settings.Enabled; }
        }

        /// <summary>
        /// True while the other node answers the heartbeat.
        /// </summary>
        public bool Connected
        {
            get { return RddcSession.Running; }
        }

        public RDDCState RDDCState
        {
            // Example: a running module with IsPrimary false gives Backup; a module that is not
            // running gives Stopped whatever IsPrimary is.
            get { return !_server.IsRunning ? RDDCState.Stopped : _server.IsPrimary ? RDDCState.Primary : RDDCState.Backup; }
        }

        public IContainer GetContainer()
        {
            // Uses the local name if this node is the default primary, otherwise the remote name,
            // which stays null until a heartbeat has been exchanged.
            Monitor.DefaultPrimary = _server.Settings.ProvidedServices.DefaultPrimary ? Monitor.LocalHostName : Monitor.RemoteHostName;
            return this;
        }

        /// <summary>
        /// Answers the other node on the local port and sends it a heartbeat every second.
        /// </summary>
        public void Start()
        {
            var communication = _server.Settings.Communication;
            lock (_syncRoot)
            {
                _rpcServer = new RpcServer(new SocketServerConfig { ListenPort = communication.Local.Port }, new PeerService(this));
                _rpcServer.Start();
                // With no remote IP the server still answers the peer, but no heartbeat is sent,
                // so Connected stays false.
                var remoteIp = communication.Remote.IPs.FirstOrDefault();
                if (!string.IsNullOrEmpty(remoteIp))
                {
                    _rpcClient = new RpcClient(remoteIp, communication.Remote.Port, false);
                    // Due time 0 and period Infinite: the first heartbeat fires at once and the
                    // timer never repeats on its own. SendHeartBeat re-arms it after each call, so
                    // heartbeats never overlap, even when one takes up to ConnectTimeout.
                    _heartBeat = new Timer(_ => SendHeartBeat(), null, 0, Timeout.Infinite);
                }
            }
            LoggerHelper.Info(string.Format("冗余服务启动，本机端口 {0}，对端 {1}:{2}", communication.Local.Port, communication.Remote.IPs.FirstOrDefault(), communication.Remote.Port));
        }

        public void Stop()
        {
            lock (_syncRoot)
            {
                // Disposing the timer and nulling _heartBeat under the lock tells a heartbeat
                // still in flight to drop its result.
                _heartBeat?.Dispose();
                _heartBeat = null;
                _rpcClient?.Dispose();
                _rpcClient = null;
                _rpcServer?.Stop();
                _rpcServer = null;
                // Marks the session down, so Connected is false after Stop.
                RddcSession.Running = false;
            }
        }

        /// <summary>
        /// Switches primary and backup on both nodes; refused while the other node does not answer.
        /// The callback gets whether it switched.
        /// </summary>
        public void Switch(Action<object> callback, SwitchState switchState)
        {
            bool switched = false;
            // The field is read once into a local, so Stop clearing it during the call does not
            // affect this call.
            var client = _rpcClient;
            // Only if the peer is connected and answers true within OperationTimeout is the local
            // role flipped.
            if (Connected && client != null && client.Call<bool>(new RpcPara { MethodName = SwitchMethod, Paras = new object[0] }, _server.Settings.Communication.OperationTimeout))
            {
                // Returns false when redundancy is disabled or the module is not running.
                switched = _server.Switch();
            }
            LoggerHelper.Info(string.Format("冗余切换({0})：{1}，当前状态 {2}", switchState, switched ? "成功" : "未切换", RDDCState));
            // The callback receives the result as a boxed bool.
            callback?.Invoke(switched);
        }

        private void SendHeartBeat()
        {
            var client = _rpcClient;
            if (client == null)
            {
                return;
            }
            // Blocks up to ConnectTimeout; a null result is handled as the peer not answering.
            var remote = client.Call<PeerState>(new RpcPara { MethodName = HeartBeatMethod, Paras = new object[] { Monitor.LocalHostName } }, _server.Settings.Communication.ConnectTimeout);
            lock (_syncRoot)
            {
                // Stopped meanwhile: the session stays down.
                if (_heartBeat == null)
                {
                    return;
                }
                if (remote != null)
                {
                    Monitor.HeartBeat = DateTime.Now;
                    Monitor.RemoteHostName = remote.HostName;
                }
                // Logs only when the state changes, so a steady connection or outage is logged
                // once.
                if (RddcSession.Running != (remote != null))
                {
                    RddcSession.Running = remote != null;
                    LoggerHelper.Info(remote != null ? "冗余对端已连接" : "冗余对端已断开");
                }
                // Re-arms one second after the call has finished, so the interval runs from the
                // end of each heartbeat. Example: a 200 ms call gives heartbeats about 1.2 s
                // apart.
                _heartBeat.Change(HeartBeatInterval, Timeout.Infinite);
            }
        }

        /// <summary>
        /// 对端看到的本机状态
        /// </summary>
        public class PeerState
        {
            public string HostName { get; set; }

            public bool IsPrimary { get; set; }
        }

        /// <summary>
        /// 应答对端的 RPC 方法
        /// </summary>
        public class PeerService
        {
            private readonly ServiceManager _manager;

            public PeerService(ServiceManager manager)
            {
                _manager = manager;
            }

            /// <summary>
            /// Answering a heartbeat also stamps HeartBeat and the remote name. So a node with no
            /// remote IP still shows its peer in the monitor, though its own Connected stays false.
            /// </summary>
            public PeerState RddcHeartBeat(string hostName)
            {
                _manager.Monitor.HeartBeat = DateTime.Now;
                _manager.Monitor.RemoteHostName = hostName;
                return new PeerState { HostName = _manager.Monitor.LocalHostName, IsPrimary = _manager._server.IsPrimary };
            }

            public bool RddcSwitch()
            {
                // Switches only locally and does not call back to the peer, since the peer has
                // asked for this switch.
                bool switched = _manager._server.Switch();
                LoggerHelper.Info(string.Format("对端请求冗余切换：{0}，当前状态 {1}", switched ? "成功" : "未切换", _manager.RDDCState));
                return switched;
            }
        }
    }
}
