/*
 * Drives a WPF panel that configures a connection through table and database combo boxes backed by
 * SqliteConfigViewModel. The constructor ensures a view model exists, binds it and turns its
 * ConnectSucess and ConnectFailure events into workbench messages. Focusing the table box tests
 * the connection on a background thread, with AnimationConfig shown throughout, and then loads or
 * clears Tables on the UI thread. Focusing the database box calls GetDatabases directly, with no
 * test.
 */
using ZALVIRIO.SCADA.Common.Log;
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
    /// SqliteConfigView.xaml 的交互逻辑
    /// Sqlite配置视图Model
    /// </summary>
    public partial class SqliteConfigView : BaseMELLARIAUserControl
    {
        /// <summary>
        /// 数据库链接配置Model
        /// </summary>
        public  SqliteConfigViewModel DbConnetionConfig;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sqliteConfigViewModel">SqliteConfigView的ViewModel</param>
        public SqliteConfigView(SqliteConfigViewModel sqliteConfigViewModel)
        {
            // A missing view model is replaced by a default one, keeping DbConnetionConfig set for
            // the handlers.
            if (sqliteConfigViewModel == null)
            {
                sqliteConfigViewModel = new SqliteConfigViewModel(new ConnectionStrResource());
            }
            this.ViewModel = sqliteConfigViewModel;
            InitializeComponent();
            this.DataContext = this.ViewModel;
            DbConnetionConfig=sqliteConfigViewModel;
            DbConnetionConfig.ConnectSucess += ConnectSucess_Event;
            DbConnetionConfig.ConnectFailure += ConnectFailure_Event;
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

        #region Sqlite配置全局事件
        /// <summary>
        /// 连接到表事件
        /// </summary>
        /// <param name="sender">控件发送方对象实体</param>
        /// <param name="e">Routed事件数据实例</param>
        private void tablesCombox_GotFocus(object sender, RoutedEventArgs e)
        {
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "数据库连接中...";
            // A new thread runs the test so the UI stays responsive; waiting on Result blocks only
            // that thread.
            new Thread(() =>
            {
                try
                {
                    var connect = DbConnetionConfig.TestConnectAsync().Result;
                    // Results are applied on the UI thread because Tables and ConnectMessage feed
                    // bound controls. Invoke waits before the finally block runs.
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
                            //清空数据
                            DbConnetionConfig.ConnectMessage = "连接超时!";
                            DbConnetionConfig.Tables = new System.Collections.Generic.List<string>();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Failures from the test or from GetTables are shown and logged rather than
                    // left unhandled on the worker.
                    ScadaWorkbenchManager.ShowException(ex);
                    Logger.Error(ex.ToString());
                }
                finally 
                {
                    // Hides the indicator on every path.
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
            // Runs synchronously on the UI thread without the indicator. The null check matters
            // only if the public field is cleared.
            if(DbConnetionConfig!=null)
            {
                DbConnetionConfig.GetDatabases();
            }
        }
        #endregion
    }
}
