/*
 * Hosts the gateway service in a console process. Main logs startup, quits if RunningInstance
 * finds another matching process, registers a handler for unhandled exceptions, then starts the
 * GatewayServiceManager singleton and keeps the main thread alive. If starting throws, the
 * exception is logged and Main returns.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Gateway;

namespace MELLARIAListener
{
    static class Program
    {
        /// <summary>
        /// Holds the text most recently logged by the unhandled-exception handler, so the same
        /// message repeated back to back is written only once.
        /// </summary>
        static string _lastUnhandledException;
        internal static object obj = new object();
        static GatewayServiceManager _gatewayServiceManager { get; set; }

        /// <summary>
        ///  应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Logger.Info(string.Format("{0}启动", AppDomain.CurrentDomain.FriendlyName));
            if (RunningInstance() != null)
            {
                return;
            }
            // The handler is registered only after the instance check, so a second instance that
            // exits early never installs it.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            try
            {
                _gatewayServiceManager = GatewayServiceManager.GetInstance();
                _gatewayServiceManager.Start();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                return;
            }
            // After a successful start Main never returns; sleeping in ten-minute steps keeps the
            // process running.
            while (true)
            {
                Thread.Sleep(TimeSpan.FromMinutes(10));
            }
        }

        /// <summary>
        ///     相同名称进程已运行
        /// </summary>
        public static Process RunningInstance()
        {
            var current = Process.GetCurrentProcess();
            var processes = Process.GetProcessesByName(current.ProcessName);
            foreach (var process in processes)
            {
                // Skips the current process by Id, so only another process with the same name and
                // a matching path check is returned.
                if (process.Id != current.Id &&
                    Environment.ProcessPath == current.MainModule.FileName)
                {
                    return process;
                }
            }
            return null;
        }

        /// <summary>
        ///     异常情况
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                lock (obj)
                {
                    var msg = e.ExceptionObject.ToString();
                    if (!Equals(msg, _lastUnhandledException))
                    {
                        _lastUnhandledException = msg;
                        Logger.Error(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                lock (obj)
                {
                    // If formatting or logging the original exception throws, the stack trace of
                    // that new exception is logged instead.
                    var msg = ex.StackTrace;
                    if (!Equals(msg, _lastUnhandledException))
                    {
                        _lastUnhandledException = msg;
                        Logger.Error(msg);
                    }
                }
            }
        }
    }
}
