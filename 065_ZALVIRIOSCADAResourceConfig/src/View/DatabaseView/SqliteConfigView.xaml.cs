/*
 * Backs a connection form for a database type with tables and databases lists. It binds a passed
 * or newly built view model and shows workbench messages for the view model's success and failure
 * events. Only the tables combo box goes through the connection test: it shows a busy overlay,
 * tests on a new thread, and updates Tables and ConnectMessage on the UI thread, hiding the
 * overlay in finally. The databases combo box calls GetDatabases directly on focus.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.ResourceConfig.ViewModel.DatabaseViewModel;
using System;
using System.Threading;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.Resource;

namespace ZALVIRIO.SCADA.ResourceConfig.View.DatabaseView
{
    /// <summary>
    /// SqliteConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class SqliteConfigView : BaseMELLARIAUserControl
    {
        /// <summary>
        /// Public field, the same instance as ViewModel and DataContext.
        /// </summary>
        public SqliteConfigViewModel DbConnetionConfig;

        public SqliteConfigView(SqliteConfigViewModel sqliteConfigViewModel)
        {
            if (sqliteConfigViewModel == null)
                sqliteConfigViewModel = new SqliteConfigViewModel(new ConnectionStrResource());

            ViewModel = sqliteConfigViewModel;
            InitializeComponent();
            DataContext = ViewModel;
            DbConnetionConfig = sqliteConfigViewModel;
            DbConnetionConfig.ConnectSucess += ConnectSucess_Event;
            DbConnetionConfig.ConnectFailure += ConnectFailure_Event;
        }
        private void ConnectSucess_Event(object sender, EventArgs e)
        {
            ScadaWorkbenchManager.ShowMessage("连接成功");
        }
        private void ConnectFailure_Event(object sender, EventArgs e)
        {
            ScadaWorkbenchManager.ShowMessage("连接超时");
        }

        private void tablesCombox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "数据库连接中...";
            new Thread(() =>
            {
                try
                {
                    // Waits on the asynchronous test from the worker thread; errors arrive wrapped
                    // in an AggregateException and go to the catch.
                    bool connect = DbConnetionConfig.TestConnectAsync().Result;
                    Dispatcher.Invoke(() =>
                    {
                        if (!connect)
                        {
                            // Empties Tables on timeout, so names from an earlier connection are
                            // not offered.
                            DbConnetionConfig.ConnectMessage = "连接超时!";
                            DbConnetionConfig.Tables = new System.Collections.Generic.List<string>();
                        }
                        else
                        {
                            DbConnetionConfig.ConnectMessage = string.Empty;
                            DbConnetionConfig?.GetTables();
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
                    // The overlay is hidden on every path, including an exception.
                    Dispatcher.Invoke(() =>
                    {
                        AnimationConfig.Hide();
                    });
                }
            }).Start();
        }

        /// <summary>
        /// Runs on the UI thread with no connection test and no overlay.
        /// </summary>
        private void dbComboBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            DbConnetionConfig?.GetDatabases();
        }
    }
}
