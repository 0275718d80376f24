using System;

namespace ZALVIRIO.SCADA.Gateway.Monitor
{
    /// <summary>
    /// 运行程序向网关服务报告的状态
    /// </summary>
    public class RunnerState
    {
        public string ProjectName { get; set; }

        public string ProjectFullPath { get; set; }

        /// <summary>
        /// 工程启动时间；未启动时为 DateTime.MinValue
        /// </summary>
        public DateTime ServiceStartTime { get; set; }

        public bool IsRunning { get; set; }

        /// <summary>
        /// 运行程序出现未处理异常，需由网关服务重启
        /// </summary>
        public bool IsFatalException { get; set; }

        /// <summary>
        /// 运行程序主动退出的原因（如 MenualExitRun）；网关服务不再重启它
        /// </summary>
        public string ExitReason { get; set; }

        public DateTime ReportTime { get; set; }
    }
}
