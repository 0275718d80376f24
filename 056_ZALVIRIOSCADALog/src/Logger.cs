/*
 * Forwards each level and exception call unchanged to Common.Log.Logger, so code in the log
 * namespace writes program logs through Log.Logger. The static class keeps no state of its own.
 */
using System;

namespace ZALVIRIO.SCADA.Log
{
    /// <summary>
    /// 程序日志 under the log namespace (Log.Logger): passes each call to Common.Log.Logger.
    /// </summary>
    public static class Logger
    {
        public static void Info(string message)
        {
            Common.Log.Logger.Info(message);
        }

        public static void Warn(string message)
        {
            Common.Log.Logger.Warn(message);
        }

        public static void Error(string message)
        {
            Common.Log.Logger.Error(message);
        }

        /// <summary>
        /// Exception, WarnException and ErrorException differ only in which Common.Log.Logger
        /// method receives the exception.
        /// </summary>
        public static void Exception(Exception ex)
        {
            Common.Log.Logger.Exception(ex);
        }

        public static void WarnException(Exception ex)
        {
            Common.Log.Logger.WarnException(ex);
        }

        public static void ErrorException(Exception ex)
        {
            Common.Log.Logger.ErrorException(ex);
        }
    }
}
