/*
 * Drives a WPF panel that configures a connection through SqlServerConfigViewModel. It fills a
 * login-mode combo box from the LoginMode enum and lets the user pick a database and a table from
 * lists held by the view model. The constructor ensures a view model exists, binds it and
 * subscribes its ConnectSucess and ConnectFailure events to workbench messages. Focusing the
 * database or table box tests the connection on a new thread while AnimationConfig shows progress.
 * Then, on the UI thread, it loads the list or clears it with a timeout message.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel.DatabaseViewModel;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Threading;
using System.Windows;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.DatabaseView
{
    /// <summary>
    /// SqlServerConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class SqlServerConfigView : BaseMELLARIAUserControl
    {
        /// <summary>
        /// 数据库链接配置Model
        /// </summary>
        public SqlServerConfigViewModel DbConnetionConfig { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sqlServerConfigViewModel">数据库链接配置Model</param>
        public SqlServerConfigView(SqlServerConfigViewModel sqlServerConfigViewModel)
        {
            // Without a supplied view model a default one is built, so DbConnetionConfig is never
            // null in the handlers.
            if (sqlServerConfigViewModel == null)
            {
                sqlServerConfigViewModel = new SqlServerConfigViewModel(new ConnectionStrResource());
            }
            this.ViewModel = sqlServerConfigViewModel;
            InitializeComponent();
            this.DataContext = this.ViewModel;
            // Must follow InitializeComponent, which creates cbloginMode. Enum.GetValues lists
            // every LoginMode member, ordered by underlying value.
            cbloginMode.ItemsSource = Enum.GetValues(typeof(LoginMode));
            DbConnetionConfig = sqlServerConfigViewModel;
            DbConnetionConfig.ConnectSucess += ConnectSucess_Event;
            DbConnetionConfig.ConnectFailure += ConnectFailure_Event;
            // Reassigns DataContext to DbConnetionConfig, which is the same object already set
            // from ViewModel.
            this.DataContext = DbConnetionConfig;
        }

        /// <summary>
        /// 连接成功事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectSucess_Event(object sender, EventArgs e)
        {
            ScadaWorkbenchManager.ShowMessage("连接成功");
        }

        /// <summary>
        /// 连接失败事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectFailure_Event(object sender, EventArgs e)
        {
            ScadaWorkbenchManager.ShowMessage("连接超时");
        }

        #region SqlServer配置全局事件
        /// <summary>
        /// 连接到表事件
        /// </summary>
        /// <param name="sender">控件发送方对象实体</param>
        /// <param name="e">Routed事件数据实例</param>
        private void tablesCombox_GotFocus(object sender, RoutedEventArgs e)
        {
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "数据库连接中...";
            // Work leaves the UI thread so a slow server does not freeze the panel. Result blocks
            // only this thread and rethrows faults as an AggregateException.
            new Thread(() =>
            {
                try
                {
                    var connect = DbConnetionConfig.TestConnectAsync().Result;
                    // Invoke returns to the UI thread and waits, so bound properties change where
                    // their controls live and the finally block hides the indicator only
                    // afterwards.
                    Dispatcher?.Invoke(() =>
                    {
                        if (connect)
                        {
                            //清空数据
                            DbConnetionConfig.ConnectMessage = string.Empty;
                            //加载数据
                            DbConnetionConfig?.GetTables();
                        }
                        else
                        {
                            // An unreachable server leaves the table list empty rather than
                            // showing names from a previous connection.
                            DbConnetionConfig.ConnectMessage = "连接超时!";
                            DbConnetionConfig.Tables = new System.Collections.Generic.List<string>();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Covers failures from the test and from loading, which Invoke rethrows here,
                    // so the thread never ends with an unhandled exception.
                    ScadaWorkbenchManager.ShowException(ex);
                    Logger.Error(ex.ToString());
                }
                finally 
                {
                    Dispatcher?.Invoke(() =>
                    {
                        AnimationConfig.Hide();
                    });
                }
            }).Start();
        }

        /// <summary>
        /// 连接到数据库事件
        /// </summary>
        /// <param name="sender">控件发送方对象实体</param>
        /// <param name="e">Routed事件数据实例</param>
        private void dbComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same sequence as the table handler, but success calls GetDatabases and failure
            // empties Databases.
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "数据库连接中...";
            new Thread(() =>
            {
                try
                {
                    var connect = DbConnetionConfig.TestConnectAsync().Result;
                    Dispatcher?.Invoke(() =>
                    {
                        if (connect)
                        {
                            //清空数据
                            DbConnetionConfig.ConnectMessage = string.Empty;
                            //加载数据
                            DbConnetionConfig.GetDatabases();
                        }
                        else
                        {
                            DbConnetionConfig.ConnectMessage = "连接超时!";
                            DbConnetionConfig.Databases = new System.Collections.Generic.List<string>();
                        }
                    });
                }
                catch (Exception ex)
                {
                    ScadaWorkbenchManager.ShowException(ex);
                    Logger.Error(ex.ToString());
                }
                finally 
                {
                    // Always hides the indicator, whatever path the worker took.
                    Dispatcher?.Invoke(() =>
                    {
                        AnimationConfig.Hide();
                    });
                }
            }).Start();
        }
        #endregion
    }
}
