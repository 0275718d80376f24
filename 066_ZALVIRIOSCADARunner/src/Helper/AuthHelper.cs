using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Gateway.Monitor;
using ZALVIRIO.SCADA.Runner.View;
using ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.Runner.Helper
{
    /// <summary>
    /// 运行授权检查：启动时及之后每小时检查一次；没有有效授权时提示并在倒计时后退出运行程序
    /// </summary>
    public class AuthHelper
    {
        private const int CheckInterval = 60 * 60 * 1000;
        private const string ExitReason = "AuthorizationExit";

        private Timer _timer;
        private Dispatcher _dispatcher;
        private int _exiting;

        /// <summary>
        /// Called on the UI thread; the first check runs at once, the message shows on that thread.
        /// </summary>
        public void Start()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _timer = new Timer(_ => Check(), null, 0, CheckInterval);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        /// <summary>
        /// The licence and how it is verified are not part of this source, so no licence is found
        /// and the runtime is not authorized.
        /// </summary>
        public bool IsAuthorized()
        {
            return false;
        }

        private void Check()
        {
            if (IsAuthorized() || Interlocked.Exchange(ref _exiting, 1) == 1)
            {
                return;
            }
            Logger.Error("未检测到有效的运行授权，程序退出");
            // The runtime ends even when showing the message or reporting the exit throws: the
            // dispatcher's handler would mark the exception handled and no check would follow.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    try
                    {
                        var messageBox = new AuthorizationExitMessageBox("未检测到有效的运行授权！");
                        ScadaWindowManager.ShowWindow(messageBox.CreateWindowSetting("授权提示"));
                    }
                    finally
                    {
                        Stop();
                        MonitorHelper.ExitRunnerKillListener(ExitReason);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
                finally
                {
                    Environment.Exit(0);
                }
            }));
        }
    }
}
