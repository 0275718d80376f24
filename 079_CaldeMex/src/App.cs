/*
 * Starts the WPF application. It fixes the working directory, creates the listen monitor,
 * registers three global exception handlers and applies the configured language dictionary. It
 * then launches the MELLARIARun and MELLARIALogService executables when no such process is found,
 * and opens one of two main windows unless another same-named process exists, in which case it
 * shows a message and kills itself. The exception handlers share one lock object, and each keeps
 * the last text and time it saw, so identical repeats are logged once. The dispatcher and domain
 * handlers also flag the listen monitor as fatal and send it a message.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.Gateway.Monitor;
using ZALVIRIO.SCADA.Helper.ScadaEnvironment;
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.Runner;
using ZALVIRIO.SCADA.Runner.Resources;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace CaldeMex
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Scans processes that share the current process name and returns the first whose Id
        /// differs from this one, as long as the path check inside passes; with no such process it
        /// returns null.
        /// </summary>
        public static Process RunningInstance()
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (Process process in processes)
            {
                if (process.Id != currentProcess.Id)
                {
                    if (Environment.ProcessPath == currentProcess.MainModule.FileName)
                    {
                        return process;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Stays null if ListenMonitor.GetInstance throws in StartListener, in which case
        /// TellListenerToRestart does nothing.
        /// </summary>
        private ListenMonitor _listenMonitor { get; set; }
        /// <summary>
        /// 设置程序运行路径为程序根目录
        /// </summary>
        public void SetWorkDirectory()
        {
            // Uses the executable's own folder, so relative paths used later in startup resolve
            // there rather than in whatever directory the program was launched from.
            string path = Process.GetCurrentProcess().MainModule.FileName;
            string directory = Path.GetDirectoryName(path);
            Directory.SetCurrentDirectory(directory);
        }

        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            // Runs first so that logging and configuration reads below see the executable's folder
            // as the current directory.
            SetWorkDirectory();
            Logger.Info(string.Format("{0}启动", AppDomain.CurrentDomain.FriendlyName));
            // The monitor is created before the exception handlers are registered, so any handler
            // that fires already has a monitor to signal.
            StartListener();
            // The duplicate check is taken here but acted on only after the language and the
            // MELLARIARun launch, so those steps run even in an instance that is about to kill
            // itself.
            Process process = RunningInstance();
            System.AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            System.Windows.Application.Current.DispatcherUnhandledException += App_DispatcherUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            SetLanguage(SystemConfigService.GetInstance().SystemConfig.Language);

            // Starts MELLARIARun.exe from the base directory only when no process of that name
            // exists and the file is present; any failure is silently ignored.
            try
            {
                Process[] p = Process.GetProcessesByName("MELLARIARun");
                if (p.Length == 0)
                {
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "MELLARIARun.exe"))
                    {
                        Process.Start(AppDomain.CurrentDomain.BaseDirectory + "MELLARIARun.exe");
                    }
                }
            }
            catch (Exception)
            {
            }

            if (process == null)
            {
                if (SystemConfigService.GetInstance().SystemConfig.UseWPFVersion)
                {
                    // The configuration flag picks which of the two main window classes is
                    // constructed; the instance is not kept in a field here.
                    new MainWindow();
                }
                else
                {
                    new EmptyMainWindow();
                }
            }
            else
            {
                System.Windows.MessageBox.Show("MELLARIARun进程已存在，请在系统托盘查看！");
                // Kill ends this process at once, so the log-service step below is never reached
                // in a duplicate instance.
                Process.GetCurrentProcess().Kill();
            }

            // Starts MELLARIALogService.exe through OSCommand when the process lookup returns null
            // or an empty list; errors are logged rather than rethrown.
            try
            {
                var processes = OSCommand.GetProcesses("MELLARIALogService");
                if (processes == null || !(processes.Count > 0))
                {
                    OSCommand.ProcessManagerStartProcess(AppDomain.CurrentDomain.BaseDirectory + "MELLARIALogService.exe");
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        public void SetLanguage(string languageName)
        {
            try
            {
                // The merged dictionaries are copied into a list first so the lookup does not
                // enumerate the collection while it is being changed.
                var dictionaryList = new List<ResourceDictionary>();
                foreach (ResourceDictionary dictionary in System.Windows.Application.Current.Resources.MergedDictionaries)
                {
                    dictionaryList.Add(dictionary);
                }
                // For example "en-US" becomes "en-US.xaml" and matches the first dictionary whose
                // Source URI ends with that text.
                string requestedCulture = languageName + ".xaml";
                ResourceDictionary resourceDictionary = dictionaryList.FirstOrDefault(t => t.Source.ToString().EndsWith(requestedCulture));
                // Removing and re-adding moves the dictionary to the end of MergedDictionaries,
                // and WPF resolves duplicate keys from the last merged dictionary, so its strings
                // win.
                System.Windows.Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                //资源语言字典保存在 LanguageKeys中
                LanguageKeys.CurrentLanguageDictionary = resourceDictionary;
            }
            catch (Exception ex)
            {
                // Any failure, such as no matching dictionary or a dictionary without a Source, is
                // written to Trace instead of being rethrown.
                Trace.TraceError(string.Format("{0}", ex));
            }
        }

        /// <summary>
        /// Single lock shared by all three exception handlers, so their last-seen text and time
        /// fields are read and updated one handler at a time.
        /// </summary>
        internal object obj = new object();

        private string _lastUnobservedTaskException;
        private System.DateTime _lastUnobservedTaskExceptionDateTime = DateTime.MinValue;
        /// <summary>
        /// Logs the message and stack trace of each exception in the inner-exception chain as a
        /// warning. The repeat check uses the top exception's ToString instead. Repeats at 0, 1.5
        /// and 3 seconds log only once, because every repeat also moves the timestamp forward.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            lock (obj)
            {
                StringBuilder fullStack = new StringBuilder();
                var exceptionString = e.Exception.ToString();
                Exception ex = e.Exception;
                while (ex != null)
                {
                    fullStack.AppendLine(ex.Message);
                    fullStack.AppendLine(ex.StackTrace);
                    ex = ex.InnerException;
                }
                if (object.Equals(exceptionString, _lastUnobservedTaskException) && (System.DateTime.Now - _lastUnobservedTaskExceptionDateTime).TotalSeconds < 2)
                {
                    _lastUnobservedTaskExceptionDateTime = System.DateTime.Now;
                }
                else
                {
                    _lastUnobservedTaskExceptionDateTime = System.DateTime.Now;

                    _lastUnobservedTaskException = exceptionString;
                    Logger.Warn(fullStack.ToString());
                }

                // Marks the exception as observed even when logging was skipped, so the runtime's
                // unobserved-task escalation policy does not apply to it.
                e.SetObserved();
            }
            
        }

        private void InitLanguage()
        {

            // zh-CN is always present, so the fallback lookups below cannot miss.
            Dictionary<string, CultureInfo> cultures = new Dictionary<string, CultureInfo>()
            {
                {"zh-CN", new CultureInfo("zh-CN")}
            };

            var directory = AppDomain.CurrentDomain.BaseDirectory;
            // A subfolder counts as a culture only if its name is a valid culture name and it
            // holds at least one *.resources.dll. An invalid name, or a second zh-CN entry, throws
            // an ArgumentException that is caught and skipped.
            foreach (var dir in Directory.GetDirectories(directory))
            {
                try
                {
                    var dirInfo = new DirectoryInfo(dir);
                    var info = CultureInfo.GetCultureInfo(dirInfo.Name);
                    if (dirInfo.GetFiles("*.resources.dll").Length > 0)
                    {
                        cultures.Add(dirInfo.Name, info);
                    }
                }
                catch (ArgumentException)
                {
                }
            }


            //Read Language Config
            var strCulture = ConfigurationManager.AppSettings["DefaultLanguage"];
            // A missing DefaultLanguage setting or one with no matching folder falls back to
            // zh-CN.
            if (strCulture == null)
                strCulture = "zh-CN";
            else
            {
                if (!cultures.ContainsKey(strCulture))
                    strCulture = "zh-CN";
            }

            // Only the calling thread's culture and UI culture are changed.
            Thread.CurrentThread.CurrentCulture = cultures[strCulture];
            Thread.CurrentThread.CurrentUICulture = cultures[strCulture];

            MessageBoxManager.InitLanguage();
        }



        private string _lastDispatcherUnhandledException;
        /// <summary>
        /// Builds a localized text from the exception's message, source and stack and logs it once
        /// per burst, using the same two-second rule as the task handler. It then signals the
        /// listen monitor. If that work throws, the outer catch repeats it with the new exception.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                try
                {
                    lock (obj)
                    {
                        string Exception = Resource.SorryForAppRunError + "\r\n" + Resource.ErrorMessage1 + e.Exception.Message + "\r\n" + Resource.ErrorSource1 + e.Exception.Source + Resource.ErrorStack + e.Exception.StackTrace;
                        if (object.Equals(Exception, _lastDispatcherUnhandledException) && (System.DateTime.Now - _lastDispatcherUnhandledExceptionDateTime).TotalSeconds < 2)
                        {
                            _lastDispatcherUnhandledExceptionDateTime = System.DateTime.Now;
                        }
                        else
                        {
                            _lastDispatcherUnhandledException = Exception;
                            _lastDispatcherUnhandledExceptionDateTime = System.DateTime.Now;
                            Logger.Error(Exception);
                            TellListenerToRestart();
                        }
                    }
                }
                catch (Exception ex)
                {
                    lock (obj)
                    {
                        string Exception = Resource.SorryForAppRunError + "\r\n" + Resource.ErrorMessage1 + ex.Message + "\r\n" + Resource.ErrorSource1 + ex.Source + Resource.ErrorStack + ex.StackTrace;
                        if (object.Equals(Exception, _lastDispatcherUnhandledException) && (System.DateTime.Now - _lastDispatcherUnhandledExceptionDateTime).TotalSeconds < 2)
                        {
                            _lastDispatcherUnhandledExceptionDateTime = System.DateTime.Now;
                        }
                        else
                        {
                            _lastDispatcherUnhandledException = Exception;
                            _lastDispatcherUnhandledExceptionDateTime = System.DateTime.Now;
                            Logger.Error(Exception);
                            TellListenerToRestart();
                        }

                    }
                }
            }
            finally
            {
                // Setting Handled in finally keeps WPF from shutting the application down for this
                // exception, even when logging itself failed.
                e.Handled = true;
            }
        }

        private System.DateTime _lastDispatcherUnhandledExceptionDateTime = DateTime.MinValue;

        private string _lastUnhandledException;
        private System.DateTime _lastUnhandledExceptionDateTime = DateTime.MinValue;
        /// <summary>
        /// Handle the unhandled exceptions by logging them and showing a dialog box.
        /// NOTE: This exception cannot be kept from terminating the application - it can only
        /// log the event, and inform the user about it. 
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                try
                {
                    lock (obj)
                    {
                        string Exception = Resource.str_SCADA + System.Environment.NewLine + e.ExceptionObject?.ToString();
                        if (object.Equals(Exception, _lastUnhandledException) && (System.DateTime.Now - _lastUnhandledExceptionDateTime).TotalSeconds < 2)
                        {
                            _lastUnhandledExceptionDateTime = System.DateTime.Now;
                        }
                        else
                        {
                            _lastUnhandledException = Exception;
                            _lastUnhandledExceptionDateTime = System.DateTime.Now;
                            Logger.Error(Exception);
                            TellListenerToRestart();
                            MessageBox.Show(Exception, Resource.ErrorTip, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    lock (obj)
                    {
                        string Exception = Resource.str_SCADA + System.Environment.NewLine + ex.StackTrace;
                        if (object.Equals(Exception, _lastUnhandledException) && (System.DateTime.Now - _lastUnhandledExceptionDateTime).TotalSeconds < 2)
                        {
                            _lastUnhandledExceptionDateTime = System.DateTime.Now;
                        }
                        else
                        {
                            _lastUnhandledException = Exception;
                            _lastUnhandledExceptionDateTime = System.DateTime.Now;
                            Logger.Error(Exception);
                            TellListenerToRestart();
                            MessageBox.Show(Exception, Resource.ErrorTip, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            finally
            { }



        }


        /// <summary>
        /// ListenMonitor.GetInstance is called once at startup; a failure is logged and leaves the
        /// monitor null.
        /// </summary>
        private void StartListener()
        {
            try
            {
                _listenMonitor = ListenMonitor.GetInstance();
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        private void TellListenerToRestart()
        {
            if (_listenMonitor != null)
            {
                // The fatal flag is set on the monitor before ClientSendMesssage is called.
                _listenMonitor.IsFatalException = true;
                _listenMonitor.ClientSendMesssage();
            }
        }
    }
}
