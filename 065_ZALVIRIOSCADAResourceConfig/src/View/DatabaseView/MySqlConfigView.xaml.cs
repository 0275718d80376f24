/*
 * Backs a connection settings form for one database type, keeping the passed view model, or a new
 * one over ConnectionStrResource when null, as both ViewModel and DataContext. The view model
 * raises success and failure events that this view turns into workbench messages. Focusing the
 * tables or databases combo box shows a busy overlay and blocks a background thread on the view
 * model's connection test. The handler then switches to the UI thread to either clear the list and
 * set a timeout message, or clear the message and call the loader for that list. Failures are
 * shown and logged, and the overlay closes in finally.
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
    /// MySqlConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class MySqlConfigView : BaseMELLARIAUserControl
    {
        public MySqlConfigViewModel DbConnetionConfig { get; set; }

        public MySqlConfigView(MySqlConfigViewModel mySqlConfigViewModel)
        {
            if (mySqlConfigViewModel == null)
                mySqlConfigViewModel = new MySqlConfigViewModel(new ConnectionStrResource());
            
            ViewModel = mySqlConfigViewModel;
            InitializeComponent();
            DataContext = ViewModel;
            DbConnetionConfig = mySqlConfigViewModel;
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

        /// <summary>
        /// Runs on the UI thread; only the overlay setup happens here before the work moves to a
        /// new thread.
        /// </summary>
        private void tablesCombox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "数据库连接中...";
            new Thread(() =>
            {
                try
                {
                    // Blocking on Result happens on the worker thread, not the UI thread, so the
                    // form stays responsive while the overlay is up.
                    bool connect = DbConnetionConfig.TestConnectAsync().Result;
                    Dispatcher.Invoke(() =>
                    {
                        // A false result empties Tables so stale names disappear, and sets the
                        // timeout text in ConnectMessage.
                        if (!connect)
                        {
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
                    // Covers both the test and the dispatched update; the error goes to the
                    // workbench and to the log.
                    ScadaWorkbenchManager.ShowException(ex);
                    Logger.Error(ex.ToString());
                }
                finally
                {
                    // Runs whether the test passed, failed or threw, so the overlay cannot stay
                    // open.
                    Dispatcher.Invoke(() =>
                    {
                        AnimationConfig.Hide();
                    });
                }
            }).Start();
        }

        /// <summary>
        /// Mirrors the tables handler but resets Databases and calls GetDatabases.
        /// </summary>
        private void dbComboBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "数据库连接中...";
            new Thread(() =>
            {
                try
                {
                    bool connect = DbConnetionConfig.TestConnectAsync().Result;
                    Dispatcher.Invoke(() =>
                    {
                        if (!connect)
                        {
                            DbConnetionConfig.ConnectMessage = "连接超时!";
                            DbConnetionConfig.Databases = new System.Collections.Generic.List<string>();
                        }
                        else
                        {
                            DbConnetionConfig.ConnectMessage = string.Empty;
                            DbConnetionConfig?.GetDatabases();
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
                    Dispatcher.Invoke(() =>
                    {
                        AnimationConfig.Hide();
                    });
                }
            }).Start();
        }
    }
}
