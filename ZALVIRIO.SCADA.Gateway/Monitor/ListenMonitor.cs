using System;
using System.Threading;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.SuperSocket.Rpc;

namespace ZALVIRIO.SCADA.Gateway.Monitor
{
    /// <summary>
    /// 运行程序一侧的监控：定时把工程的运行状态报告给本机的网关服务（RPC 方法 ReportRunnerState），
    /// 网关服务据此回答状态查询，并在心跳中断或致命异常时重启运行程序
    /// </summary>
    public class ListenMonitor : BaseObject
    {
        public const string ReportMethod = "ReportRunnerState";

        private const int HeartBeatInterval = 5000;
        private const int CallTimeout = 3000;
        private static readonly object SyncRoot = new object();
        private static ListenMonitor _instance;
        private readonly Timer _heartBeat;

        private ListenMonitor()
        {
            Name = "ListenMonitor";
            _heartBeat = new Timer(_ => ClientSendMesssage(), null, HeartBeatInterval, HeartBeatInterval);
        }

        /// <summary>
        /// The one monitor of the process; null while monitoring (SystemConfig.EnableMortoring)
        /// is off.
        /// </summary>
        public static ListenMonitor GetInstance()
        {
            if (!SystemConfigService.GetInstance().SystemConfig.EnableMortoring)
            {
                return null;
            }
            lock (SyncRoot)
            {
                return _instance ?? (_instance = new ListenMonitor());
            }
        }

        /// <summary>
        /// 网关服务地址
        /// </summary>
        public string Ip { get; set; } = "127.0.0.1";

        /// <summary>
        /// 网关服务 RPC 端口
        /// </summary>
        public int Port { get; set; } = 7668;

        public bool IsFatalException { get; set; }

        public string ExitReason { get; set; }

        /// <summary>
        /// The state of the server host's project now.
        /// </summary>
        public RunnerState GetState()
        {
            var project = ServerHostManager.GetServerHost().Project;
            return new RunnerState
            {
                ProjectName = project?.Name,
                ProjectFullPath = project?.ProjectFullPath,
                ServiceStartTime = project?.StartTime ?? DateTime.MinValue,
                IsRunning = project?.IsRunning == true,
                IsFatalException = IsFatalException,
                ExitReason = ExitReason,
                ReportTime = DateTime.Now
            };
        }

        /// <summary>
        /// Reports the state to the gateway service now; false when it did not take it.
        /// </summary>
        public bool ClientSendMesssage()
        {
            try
            {
                using (var client = new RpcClient(Ip, Port, false))
                {
                    return client.Call<bool>(new RpcPara { MethodName = ReportMethod, Paras = new object[] { GetState() } }, CallTimeout);
                }
            }
            catch (Exception ex)
            {
                Logger.WarnException(ex);
                return false;
            }
        }

        /// <summary>
        /// Ends the heartbeat; the last report stands.
        /// </summary>
        public void StopHeartBeat()
        {
            _heartBeat.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }
}
