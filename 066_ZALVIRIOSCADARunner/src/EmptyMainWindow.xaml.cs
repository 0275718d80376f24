/*
 * Runs the SCADA runner as a tray-resident window that loads, starts and stops a project. The
 * constructor registers the runtime window display, starts the auth helper, sets the UI language,
 * creates the tray icon and launches project start-up on a background task. That task loads the
 * startup project, or the demo project as a fallback, and adds the listen monitor to its objects.
 * It then initializes and starts the project, and only afterwards adds the Exit item to the tray
 * menu on the UI thread. Exit asks for a password when the configuration requires one. It then
 * stops the project on a worker task, stops the auth helper and kills the process. Any load
 * failure or host error logs and ends the process.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.Gateway;
using ZALVIRIO.SCADA.Gateway.Monitor;
using ZALVIRIO.SCADA.Runner.Helper;
using ZALVIRIO.SCADA.Server;
using ZALVIRIO.SCADA.SysConfigure.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using ZALVIRIO.SCADA.Runner.Resources;

namespace ZALVIRIO.SCADA.Runner
{
    /// <summary>
    /// EmptyMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EmptyMainWindow : Window
    {
        /// <summary>
        /// Tray icon whose menu stays empty until the project is initialized; it is disposed just
        /// before the process is killed.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _notifyIcon;

        private readonly AuthHelper _authHelper = new AuthHelper();

        /// <summary>
        /// Guards StopServer so repeated Exit clicks start only one stop task; it is cleared in
        /// stop's finally block.
        /// </summary>
        private bool _isClick;

        /// <summary>
        /// Null until InitProject runs on the background task; start uses the null check to load
        /// the project only once.
        /// </summary>
        private ServerHost _serverHost;
        public EmptyMainWindow()
        {
            //设置窗口类型为 运行时模式
            ScadaWindowManager.Register(new WindowDisplay(), typeof(IWindowDisplay));

            _authHelper.Start();
            
            // Must run before InitializeComponent so elements created from XAML pick up the
            // overridden default Language.
            InitLanguage();
            InitializeComponent();
            InitNotifyIcon();
            // Returns at once; the window finishes constructing without waiting for the project to
            // load.
            StartServer();
        }

        /// <summary>
        /// 初始化总图语言
        /// </summary>
        private void InitLanguage()
        {
            //初始化语言
            try
            {
                // OverrideMetadata throws if called again for the same type, and the empty catch
                // swallows that.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(
                    System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
            }
            catch
            { }
        }

        /// <summary>
        /// 初始化任务栏图标
        /// </summary>
        private void InitNotifyIcon()
        {
            _notifyIcon = new System.Windows.Forms.NotifyIcon { Text = Title, Visible = true };
            _notifyIcon.BalloonTipTitle = Resource.SIESCADAServiceStatus;
            _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            // Left empty here; AddSysMenu fills it only after InitProject succeeds, so Exit
            // appears only once the project is initialized.
            _notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
        }

        private void AddSysMenu()
        {
            System.Windows.Forms.ToolStripMenuItem miExit = new System.Windows.Forms.ToolStripMenuItem("Exit");
            // Binds to the Close(object, EventArgs) overload below, not Window.Close.
            miExit.Click += Close;
            System.Windows.Forms.ToolStripMenuItem[] mms = { miExit };
            _notifyIcon.ContextMenuStrip.Items.AddRange(mms);
        }

        /// <summary>
        /// 使用敏感操作验证进行密码确认
        /// </summary>
        private void Close(object sender, EventArgs e)
        {
            // A failed or cancelled check leaves the process running unchanged.
            if (!CheckPassword("退出服务验证", "程序退出需要权限验证，请输入密码："))
            {
                return;
            }
            StopServer();
        }

        /// <summary>
        /// 敏感操作，获取下一步操作的权限
        /// </summary>
        /// <returns></returns>
        private bool CheckPassword(string title, string description)
        {
            var sysConfig = new SystemConfigViewModel(SystemConfigService.GetInstance().SystemConfig);
            if (sysConfig.RunnerExitNeedPassword)
            {
                //如果密码并不等于系统密码
                var frmPasswordCheck = new FrmPasswordCheck(description);
                // ShowWindow yields a nullable bool, so only an explicit true passes; cancel
                // (false) or a null result fails.
                var isPassPassword = ScadaWindowManager.ShowWindow(frmPasswordCheck.CreateWindowSetting(title));
                return isPassPassword == true;
            }
            // With the flag off, Exit proceeds without any dialog.
            return true;
        }

        /// <summary>
        /// 记录错误信息，并退出应用程序
        /// </summary>
        /// <param name="error"></param>
        private void NotifyError(string error)
        {
            Logger.Error(error);
            MonitorHelper.ExitRunnerKillListener("MenualExitRun");
            // Ends the process with code 0, so InitProject never continues past a failed check.
            Environment.Exit(0);
        }
        /// <summary>
        /// 启动主机
        /// </summary>
        private void InitProject()
        {
            string startupProject = ServerHostManager.GetStartupProject();
            string demoProject = ServerHostManager.GetDemoProject();
            // If no startup project is configured and the demo file exists, the demo is used;
            // otherwise the empty path is caught below.
            if (string.IsNullOrWhiteSpace(startupProject) && File.Exists(demoProject))
            {
                startupProject = demoProject;
            }

            if (string.IsNullOrEmpty(startupProject))
            {
                NotifyError("获取工程启动路径失败，请在开发工具配置默认工程");
            }

            if (!File.Exists(startupProject))
            {
                NotifyError("工程文件不存在，加载失败");
            }

            _serverHost = ServerHost.GetInstance(false);
            // Subscribed before LoadProject so errors raised during loading reach the handler.
            _serverHost.Error += _serverHost_Error;
            _serverHost.LoadProject(startupProject);
            if (_serverHost.Project == null)
            {
                NotifyError("工程加载失败");
            }

            ListenMonitor listenMonitor = ListenMonitor.GetInstance();
            if (listenMonitor != null)
            {
                //monitor单件对象需手动加入工程数据表中
                _serverHost.Project.Objects.TryAdd(listenMonitor.FullName, listenMonitor);
            }

            _serverHost.Project?.Init();
            // InitProject runs on a thread-pool task, so the menu is built on the UI thread;
            // Invoke blocks until it is added.
            Dispatcher.Invoke(new Action(() =>
            {
                AddSysMenu();
            }));
        }

        private void _serverHost_Error(object sender, ExceptionArgs e)
        {
            Logger.ErrorException(e.Exception);
            Environment.Exit(0);
        }

        /// <summary>
        /// 启动主机
        /// </summary>
        private void StartServer()
        {
            // Runs start on the thread pool so loading does not block the UI thread.
            Task.Factory.StartNew(start);
        }

        /// <summary>
        /// 栈关闭主机
        /// </summary>
        private void StopServer()
        {
            if (_isClick)
            {
                return;
            }
            _isClick = true;

            Task.Factory.StartNew(stop);
        }

        private void start()
        {
            try
            {
                // An exception here is only logged, and if it occurs before AddSysMenu the tray
                // menu stays empty.
                if (_serverHost == null) InitProject();
                _serverHost?.Project?.Start();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
        
        private void stop()
        {
            try
            {
                _serverHost?.Project?.Stop();
            }
            finally
            {
                // Cleared even when Stop throws, so a later Exit click can try again.
                _isClick = false;
            }
            
            _authHelper.Stop();
            // Disposing the icon on the UI thread removes it from the tray before Kill ends the
            // process.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _notifyIcon?.Dispose();
                MonitorHelper.ExitRunnerKillListener("MenualExitRun");
                Process.GetCurrentProcess().Kill();
            }));
        }
    }
}
