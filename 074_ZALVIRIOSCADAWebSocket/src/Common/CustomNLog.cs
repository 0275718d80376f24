/*
 * Connects SuperSocket's and NLog's logging to the program's Logger. CustomNLog passes
 * SuperSocket's info and error calls to an NLog logger. On first use, LoggerSource builds a
 * private NLog factory whose single rule sends every level to a method target, and that target
 * hands each event to Logger.Error, Warn, Info or Debug by level. Logger.Log exposes the one
 * LoggerSource, so every caller gets the same NLog logger.
 */
using System;
using NLog.Config;
using NLog.Targets;
using SuperSocket.SocketBase.Logging;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.WebSocket.Common
{
    /// <summary>
    /// SuperSocket 日志接口的 NLog 实现
    /// </summary>
    public class CustomNLog : ILog
    {
        private readonly NLog.Logger _logger;

        public CustomNLog(NLog.Logger logger)
        {
            _logger = logger;
        }

        public void Info(string message)
        {
            _logger.Info(message);
        }

        public void Error(string message, Exception exception)
        {
            // NLog's overload takes the exception first, then the message.
            _logger.Error(exception, message);
        }
    }

    /// <summary>
    /// Logger.Log：程序日志的 NLog 入口
    /// </summary>
    public static class LoggerExtension
    {
        /// <summary>
        /// A C# extension block that adds a static Log property to the Logger type.
        /// </summary>
        extension(Logger)
        {
            public static LoggerSource Log => LoggerSource.Instance;
        }
    }

    /// <summary>
    /// GetLogger() 取得一个 NLog 日志对象，其日志按级别写入程序日志（Logger）
    /// </summary>
    public sealed class LoggerSource
    {
        internal static readonly LoggerSource Instance = new LoggerSource();

        /// <summary>
        /// Lazy creates the logger once, thread-safe by default, so every GetLogger call returns
        /// the same instance.
        /// </summary>
        private readonly Lazy<NLog.Logger> _logger = new Lazy<NLog.Logger>(CreateLogger);

        public NLog.Logger GetLogger()
        {
            return _logger.Value;
        }

        private static NLog.Logger CreateLogger()
        {
            var configuration = new LoggingConfiguration();
            // The rule covers all levels, so the only choice of level happens in Write.
            configuration.AddRuleForAllLevels(new MethodCallTarget("program", (e, parameters) => Write(e)));
            // A separate LogFactory keeps this configuration apart from NLog's global LogManager
            // setup.
            return new NLog.LogFactory { Configuration = configuration }.GetLogger("SuperSocket");
        }

        private static void Write(NLog.LogEventInfo e)
        {
            // The exception's ToString, stack trace included, is appended on a new line.
            var message = e.Exception == null ? e.FormattedMessage : e.FormattedMessage + Environment.NewLine + e.Exception;
            // Fatal lands here because it ranks above Error. Trace and Debug both fall through to
            // the last branch.
            if (e.Level >= NLog.LogLevel.Error)
            {
                Logger.Error(message);
            }
            else if (e.Level == NLog.LogLevel.Warn)
            {
                Logger.Warn(message);
            }
            else if (e.Level == NLog.LogLevel.Info)
            {
                Logger.Info(message);
            }
            else
            {
                Logger.Debug(message);
            }
        }
    }
}
