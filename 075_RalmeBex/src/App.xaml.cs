/*
 * Sets up the WPF application at startup and handles its uncaught exceptions. The startup handler
 * picks the render mode from app settings, sets the working directory, registers an environment
 * and a window display with the workbench manager, and hooks three exception events and an
 * assembly resolver. It then makes sure the log service process is running and applies the
 * configured language. The three exception handlers share one lock and each keeps its own
 * last-message text and time, so that a repeat of the same text within two seconds is neither
 * logged nor shown again.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace RalmeBex
{
    public partial class App : Application
    {
        /// <summary>
        /// Single lock shared by all three exception handlers, so their checks and updates of the
        /// last-exception fields never interleave.
        /// </summary>
        internal object obj = new object();

        #region 集中处理异常

        /// <summary>
        /// Each last-text and last-time pair drives the two-second repeat check in its own handler;
        /// MinValue and null mean nothing has been seen yet.
        /// </summary>
        private DateTime _lastUnobservedTaskExceptionDateTime = DateTime.MinValue;
        private string _lastUnobservedTaskException = null;
        private DateTime _lastDispatcherUnhandledExceptionDateTime = DateTime.MinValue;
        private string _lastDispatcherUnhandledException = null;

        private DateTime _lastUnhandledExceptionDateTime = DateTime.MinValue;
        private string _lastUnhandledException = null;

        void Application_Startup(object sender, StartupEventArgs e)
        {
            // A missing key yields null, so the null-conditional comparison is false; any casing
            // of "true", such as "TRUE", turns on software rendering.
            string value = ConfigurationManager.AppSettings.Get("RenderInSoftware");
            bool started = false;
            if (value?.ToLowerInvariant() == "true")
            {
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                started = true;
            }

            // Logging of the render choice waits until the working directory is set.
            SetWorkDirectory();
            if (started)
                Logger.Info("启动 RenderInSoftware");
            MellariaEnvironment mellariaEnvironment = new MellariaEnvironment(HostProcess.HMI);
            ScadaWorkbenchManager.Register(mellariaEnvironment, typeof(MellariaEnvironment));

            WindowDisplay windowDisplay = new WindowDisplay();
            ScadaWorkbenchManager.Register(windowDisplay, typeof(IWindowDisplay));

            // These handlers are attached only after the workbench registrations above, so
            // exceptions thrown before this point do not reach them.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.Current.DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.AssemblyResolve += Resolver;

            var dinfo = ZALVIRIO.SCADA.Helper.ScadaEnvironment.OSCommand.GetProcesses("MELLARIALogService");
            // A null or empty process list means the log service is not running, so it is started
            // from the application base directory.
            if (dinfo == null || dinfo.Count <= 0)
            {
                ZALVIRIO.SCADA.Helper.ScadaEnvironment.OSCommand.ProcessManagerReStartProcess(AppDomain.CurrentDomain.BaseDirectory + @"MELLARIALogService.exe");
             }

            SetLanguage(SystemConfigService.GetInstance().SystemConfig.Language);

        }

        /// <summary>
        /// Loads CefSharp assemblies from an x64 or x86 subfolder that matches the process bitness;
        /// any other name, or a missing file, returns null so normal resolution continues.
        /// </summary>
        private static Assembly Resolver(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("CefSharp"))
            {
                // The display name is cut at its first comma, so "CefSharp.Core, Version=..."
                // becomes "CefSharp.Core.dll".
                var archSpecificPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                    Environment.Is64BitProcess ? "x64" : "x86",
                    args.Name.Split(new[] { ',' }, 2)[0] + ".dll");

                return File.Exists(archSpecificPath)
                    ? Assembly.LoadFile(archSpecificPath)
                    : null;
            }

            return null;
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            lock (obj)
            {
                Exception exception = e.Exception;
                string exceptionStr = exception.ToString();
                // A repeat only refreshes the timestamp, so the window slides: the same text
                // arriving every second stays silent until a gap of two seconds or more.
                if (Equals(_lastUnobservedTaskException, exceptionStr) &&
                   (DateTime.Now - _lastUnobservedTaskExceptionDateTime).TotalSeconds < 2)
                {
                    _lastUnobservedTaskExceptionDateTime = DateTime.Now;
                }
                else
                {
                    Logger.Warn(exceptionStr);
                    _lastUnobservedTaskException = exceptionStr;
                    _lastUnobservedTaskExceptionDateTime = DateTime.Now;
                    ScadaWorkbenchManager.ShowException(exception, null);
                }

                // Marking the exception observed runs for repeats too, so an unobserved task fault
                // is handled here instead of being escalated.
                e.SetObserved();
            }
        }
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            lock (obj)
            {
                string exceptionStr = e.Exception.ToString();
                if (Equals(_lastDispatcherUnhandledException, exceptionStr) &&
                   (DateTime.Now - _lastDispatcherUnhandledExceptionDateTime).TotalSeconds < 2)
                {
                    _lastDispatcherUnhandledExceptionDateTime = DateTime.Now;
                }
                else
                {
                    _lastDispatcherUnhandledException = exceptionStr;
                    _lastDispatcherUnhandledExceptionDateTime = DateTime.Now;
                    Logger.Error(exceptionStr);
                    ScadaWorkbenchManager.ShowException(e.Exception, null);
                }

                // Marking it handled keeps the application running after a UI-thread exception,
                // whether or not it was shown.
                e.Handled = true;
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            lock (obj)
            {
                string exceptionStr = e.ExceptionObject.ToString();

                if (Equals(exceptionStr, _lastUnhandledException) &&
                   (DateTime.Now - _lastUnhandledExceptionDateTime).TotalSeconds < 2)
                {
                    _lastUnhandledExceptionDateTime = DateTime.Now;
                    // A repeat within two seconds returns before the exit below, so only the first
                    // report of that text ends the process.
                    return;
                }

                _lastUnhandledException = exceptionStr;
                _lastUnhandledExceptionDateTime = DateTime.Now;

                string severity = "未捕获的异常";
                // Missing vc2015 redist - nice default error message
                if (exceptionStr.Contains("System.IO.FileNotFoundException") && exceptionStr.Contains("CefSharp.Core.dll"))
                {
                    severity = "可能需要安装VC++2015或以上的版本";
                    exceptionStr = "** 可能需要安装VC++2015或以上的版本" + Environment.NewLine + Environment.NewLine + exceptionStr;

                }

                Logger.Error(exceptionStr);


                var md = new MessageDisplay();

                md.ShowException(exceptionStr, severity);
                // The process exits with code 0 right after the message is shown.
                Environment.Exit(0);
            }
        }
        /// <summary>
        /// 设置工作目录，这样才能在中间件中写数据到文件
        /// </summary>
        public void SetWorkDirectory()
        {
            // Uses the path of the running executable's main module, so relative file paths
            // resolve beside the program, not wherever it was launched from.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName));
        }
        /// <summary>
        /// 设置语言
        /// </summary>
        public void SetLanguage(string languageName)
        {
            try
            {
                List<ResourceDictionary> dictionaryList = new List<ResourceDictionary>();
                foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
                {
                    dictionaryList.Add(dictionary);
                }
                // A name such as "en-US" matches the merged dictionary whose source ends with
                // "en-US.xaml".
                string requestedCulture = languageName + ".xaml";
                ResourceDictionary resourceDictionary = dictionaryList.FirstOrDefault(t => t.Source.ToString().EndsWith(requestedCulture));

                // Removing and re-adding moves the dictionary to the end of the merged list, where
                // WPF gives its keys precedence over earlier dictionaries.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);

                ZALVIRIO.SCADA.Language.LanguageKeys.CurrentLanguageDictionary = resourceDictionary;
            }
            catch (Exception ex)
            {
                // Any failure while switching is written to the trace, and the resources stay as
                // they were before the failing step.
                Trace.TraceError($"{ex}");
            }
        }
        #endregion
    }

}
