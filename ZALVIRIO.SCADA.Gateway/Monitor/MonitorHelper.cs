namespace ZALVIRIO.SCADA.Gateway.Monitor
{
    /// <summary>
    /// 运行程序退出时通知网关服务
    /// </summary>
    public static class MonitorHelper
    {
        /// <summary>
        /// Tells the gateway service that the runtime exits for this reason (so it does not
        /// start it again) and ends the heartbeat. Nothing is sent while monitoring is off.
        /// </summary>
        public static void ExitRunnerKillListener(string reason)
        {
            var monitor = ListenMonitor.GetInstance();
            if (monitor == null)
            {
                return;
            }
            monitor.ExitReason = reason;
            monitor.StopHeartBeat();
            monitor.ClientSendMesssage();
        }
    }
}
