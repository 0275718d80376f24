/*
 * Logs startup, exits if another instance with the same process name is found, and hooks three
 * global exception sources: unobserved task faults, WPF dispatcher exceptions and AppDomain-level
 * unhandled exceptions. Each handler builds a text form of the exception and compares it with the
 * last text logged from the same source. It skips logging when the text matches and less than 2
 * seconds have passed since the last hit. All three handlers take the same lock, so only one
 * thread at a time reads and writes their dedup fields. The handlers are registered before the
 * instance check, so a duplicate launch is still covered until it kills itself.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.Common.Log;

namespace TormeTix
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Single lock object shared by all three handlers; it guards the six dedup fields below
        /// and also serializes the log writes and the error dialog.
        /// </summary>
        internal object obj = new object();
        private string _lastUnobservedTaskException;
        /// <summary>
        /// MinValue makes the first time difference far above 2 seconds, so the first exception
        /// from a source is always logged; the null text fields give the same effect.
        /// </summary>
        private DateTime _lastUnobservedTaskExceptionDateTime = DateTime.MinValue;
        private string _lastDispatcherUnhandledException;
        private DateTime _lastDispatcherUnhandledExceptionDateTime = DateTime.MinValue;
        private string _lastUnhandledException;
        private DateTime _lastUnhandledExceptionDateTime = DateTime.MinValue;

        /// <summary>
        /// 程序启动记录日志
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void App_OnStartup(object sender, StartupEventArgs e)
        {
            //记录启动日志
            Logger.Info(string.Format("{0}启动", AppDomain.CurrentDomain.FriendlyName));
            //对当前Process的所有线程添加异常捕获
            Process process1 = App.RunningInstance();
            // Wiring happens before the duplicate check, so even the exit path below runs under
            // these hooks.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);
            Current.DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            // A non-null result means another process passed the check in RunningInstance; this
            // instance shows a notice and then kills itself without normal shutdown.
            if (process1 != null)
            {
                MessageBox.Show(AppDomain.CurrentDomain.FriendlyName + "进程已存在，请在系统托盘查看！");
                //结束进程本身
                Process.GetCurrentProcess().Kill();
            }
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            lock (obj)
            {
                #region 异常堆栈

                var stack = new System.Text.StringBuilder();
                // The dedup key is the full ToString text, while the logged text is built
                // separately from each exception's message and stack, following the InnerException
                // chain.
                var ExDetail = e.Exception.ToString();
                Exception ex = e.Exception;
                while (ex != null)
                {
                    stack.AppendLine(ex.Message);
                    stack.AppendLine(ex.StackTrace);
                    ex = ex.InnerException;
                }
                //毫秒间异常相同，不写入，且间隔2秒以上异常才重复写入
                if (object.Equals(ExDetail, _lastUnobservedTaskException)
                    && (DateTime.Now - _lastUnobservedTaskExceptionDateTime).TotalSeconds < 2)
                {
                    // The timestamp is refreshed even when skipping, so a steady stream of the
                    // same exception stays suppressed. Hits at 0 s, 1.5 s and 3.0 s log only the
                    // first, because each later hit comes less than 2 s after the one before it.
                    _lastUnobservedTaskExceptionDateTime = DateTime.Now;
                    // The exception is marked observed on both paths so the runtime does not treat
                    // the fault as unhandled.
                    e.SetObserved();
                    return;
                }
                _lastUnobservedTaskExceptionDateTime = DateTime.Now;
                _lastUnobservedTaskException = ExDetail;
                //记录错误日志
                ZALVIRIO.SCADA.Common.Log.Logger.Warn(stack.ToString());
                #endregion
                e.SetObserved();
            }
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                lock (obj)
                {
                    #region 异常堆栈
                    // Here the key and the logged text are the same string, built from the app
                    // name, message, source and stack trace.
                    string ExDetail = AppDomain.CurrentDomain.FriendlyName + "\r\n" + e.Exception.Message + "\r\n" + e.Exception.Source + e.Exception.StackTrace;
                    //毫秒间异常相同，不写入，且间隔2秒以上异常才重复写入
                    if (object.Equals(ExDetail, _lastDispatcherUnhandledException)
                      && (DateTime.Now - _lastDispatcherUnhandledExceptionDateTime).TotalSeconds < 2)
                    {
                        _lastDispatcherUnhandledExceptionDateTime = DateTime.Now;
                        return;
                    }
                    _lastDispatcherUnhandledException = ExDetail;
                    _lastDispatcherUnhandledExceptionDateTime = DateTime.Now;
                    //记录错误日志
                    ZALVIRIO.SCADA.Common.Log.Logger.Error(ExDetail);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Reached only if the logging above throws; the same dedup fields are reused,
                // keyed on the logging exception instead.
                lock (obj)
                {
                    #region 异常堆栈
                    string ExDetail = AppDomain.CurrentDomain.FriendlyName + "\r\n" + ex.Message + "\r\n" + ex.Source + ex.StackTrace;
                    //毫秒间异常相同，不写入，且间隔2秒以上异常才重复写入
                    if (object.Equals(ExDetail, _lastDispatcherUnhandledException)
                      && (DateTime.Now - _lastDispatcherUnhandledExceptionDateTime).TotalSeconds < 2)
                    {
                        _lastDispatcherUnhandledExceptionDateTime = DateTime.Now;
                        return;
                    }
                    _lastDispatcherUnhandledException = ExDetail;
                    _lastDispatcherUnhandledExceptionDateTime = DateTime.Now;
                    //记录错误日志
                    ZALVIRIO.SCADA.Common.Log.Logger.Error(ExDetail);
                    #endregion
                }
            }
            finally
            {
                // Set in finally so it holds on the skip path and when logging fails, which lets
                // the dispatcher keep running instead of the exception escaping further.
                e.Handled = true;//设置异常已处理
            }
        }

        //重写应用程序未处理异常界面展示
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                lock (obj)
                {
                    #region 异常堆栈
                    // ExceptionObject is typed as object and may not be an Exception, so ToString
                    // is used with a null check.
                    string ExDetail = AppDomain.CurrentDomain.FriendlyName + "\r\n" + e.ExceptionObject?.ToString();
                    //毫秒间异常相同，不写入，且间隔2秒以上异常才重复写入
                    if (object.Equals(ExDetail, _lastUnhandledException)
                        && (DateTime.Now - _lastUnhandledExceptionDateTime).TotalSeconds < 2)
                    {
                        _lastUnhandledExceptionDateTime = DateTime.Now;
                        return;
                    }
                    _lastUnhandledException = ExDetail;
                    _lastUnhandledExceptionDateTime = DateTime.Now;
                    //记录错误日志
                    ZALVIRIO.SCADA.Common.Log.Logger.Error(ExDetail);
                    // The dialog is shown while the lock is held, so the other handlers wait until
                    // it is dismissed; a suppressed repeat shows no dialog.
                    MessageBox.Show(ExDetail, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                lock (obj)
                {
                    #region 异常堆栈

                    // In this fallback only the stack trace of the logging failure is recorded,
                    // without its message.
                    string ExDetail = AppDomain.CurrentDomain.FriendlyName + Environment.NewLine + ex.StackTrace;
                    //毫秒间异常相同，不写入，且间隔2秒以上异常才重复写入
                    if (object.Equals(ExDetail, _lastUnhandledException)
                        && (DateTime.Now - _lastUnhandledExceptionDateTime).TotalSeconds < 2)
                    {
                        _lastUnhandledExceptionDateTime = DateTime.Now;
                        return;
                    }
                    _lastUnhandledException = ExDetail;
                    _lastUnhandledExceptionDateTime = DateTime.Now;
                    //记录错误日志
                    ZALVIRIO.SCADA.Common.Log.Logger.Error(ExDetail);
                    MessageBox.Show(ExDetail, "错误提示", MessageBoxButton.OK, MessageBoxImage.Error);
                    #endregion
                }
            }
        }

        /// <summary>
        /// 启动程序检测是否已经启动，防止程序多开
        /// </summary>
        /// <returns></returns>
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            // Process names carry no path or extension, and the list includes this process, hence
            // the Id check. The process runs as the .exe beside this assembly's .dll.
            Process[] processes = Process.GetProcessesByName(current.ProcessName);
            // Returns the first other process that passes the path test. When none does, the loop
            // ends and null tells the caller that no other instance is running.
            foreach (Process process in processes)
                if (process.Id != current.Id && System.IO.Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".exe") == current.MainModule.FileName)
                    return process;
            return null;
        }
    }
}
