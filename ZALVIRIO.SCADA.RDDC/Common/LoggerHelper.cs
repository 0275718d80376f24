/*
 * Sends a redundancy message to the shared logger and, when a monitor delegate is set, passes it
 * the same message prefixed with the time of day.
 */
using System;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.RDDC.Common
{
    /// <summary>
    /// 冗余模块日志：写入日志，并交给外部监视（如运行程序的控制台视图）
    /// </summary>
    public static class LoggerHelper
    {
        /// <summary>
        /// 外部监视：每条冗余日志的文本
        /// </summary>
        public static Action<string> _externalMonitor;

        public static void Info(string message)
        {
            Logger.Info(message);
            // The prefix has the form HH:mm:ss.fff followed by a space.
            _externalMonitor?.Invoke(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);
        }
    }
}
