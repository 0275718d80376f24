/*
 * Static logging front end over NLog. The NLog logger is built once, when the class is first used,
 * with a daily file target and a UDP Log4J XML target. Both targets read LogConfig from
 * SystemConfigService on every event, so changes to the log path or the log server settings apply
 * without rebuilding.
 */
using System;
using System.IO;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Filters;
using NLog.Layouts;
using NLog.Targets;
using ZALVIRIO.SCADA.Common.SystemConfiguration;

namespace ZALVIRIO.SCADA.Common.Log
{
    /// <summary>
    /// 程序日志：按天写入系统配置的本地日志目录（yyyy-MM-dd.log）；开启 IsPullMELLARIALog 时，
    /// 同时以 log4j XML 数据报（UDP）发送到配置的日志服务。配置在每条日志写出时读取。
    /// </summary>
    public static class Logger
    {
        private static readonly NLog.Logger Log = CreateLogger();

        public static void Trace(string message)
        {
            Log.Trace(message);
        }

        public static void Debug(string message)
        {
            Log.Debug(message);
        }

        public static void Info(string message)
        {
            Log.Info(message);
        }

        public static void Warn(string message)
        {
            Log.Warn(message);
        }

        public static void Error(string message)
        {
            Log.Error(message);
        }

        public static void Exception(System.Exception ex)
        {
            // Logs at Error level with the exception and its message; a null exception gives a
            // null message. ErrorException does the same.
            Log.Error(ex, ex?.Message);
        }

        public static void WarnException(System.Exception ex)
        {
            Log.Warn(ex, ex?.Message);
        }

        public static void ErrorException(System.Exception ex)
        {
            Log.Error(ex, ex?.Message);
        }

        private static LogConfig Config
        {
            get { return SystemConfigService.GetInstance().SystemConfig.LogConfig; }
        }

        private static NLog.Logger CreateLogger()
        {
            var configuration = new LoggingConfiguration();

            // The file name is worked out per event: an event goes to the yyyy-MM-dd.log of its
            // own day in LocalLogPath, or in the program folder when that path is null.
            var file = new FileTarget("file")
            {
                FileName = Layout.FromMethod(e => Path.Combine(Config.LocalLogPath ?? AppContext.BaseDirectory, e.TimeStamp.ToString("yyyy-MM-dd") + ".log")),
                Layout = "${longdate} [${level:uppercase=true}] ${message}${onexception:${newline}${exception:format=tostring}}",
                Encoding = Encoding.UTF8
            };
            configuration.AddRuleForAllLevels(file);

            var logServer = new Log4JXmlTarget("logServer")
            {
                Address = Layout.FromMethod(e => "udp://" + Config.MELLARIALogServerIp + ":" + Config.MELLARIALogServerPort)
            };
            var rule = new LoggingRule("*", LogLevel.Trace, logServer);
            // Events go to the log server only while IsPullMELLARIALog is on and
            // MELLARIALogServerIp is not empty; otherwise only this rule ignores them, and the
            // file still gets them.
            rule.Filters.Add(new WhenMethodFilter(e => Config.IsPullMELLARIALog && !string.IsNullOrEmpty(Config.MELLARIALogServerIp)
                ? FilterResult.Log
                : FilterResult.Ignore));
            configuration.LoggingRules.Add(rule);

            var factory = new LogFactory { Configuration = configuration };
            return factory.GetLogger(AppDomain.CurrentDomain.FriendlyName);
        }
    }
}
