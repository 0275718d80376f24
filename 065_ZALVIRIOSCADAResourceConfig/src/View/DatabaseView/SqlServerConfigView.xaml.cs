/*
 * Backs the connection form for a database type with a selectable login mode. The constructor
 * binds the view model, creating one over a new ConnectionStrResource if null. It also fills the
 * login-mode combo box from the LoginMode enum and turns the view model's success and failure
 * events into workbench messages. Focusing the tables or databases combo box shows a busy overlay,
 * runs the connection test on a new thread, and applies the outcome on the UI thread through
 * Dispatcher.Invoke. Errors are shown and logged, and the overlay is hidden in finally.
 */
using ZALVIRIO.SCADA.Common.Log;
using System;
using System.Threading;
using System.Windows.Controls;
using Enum = System.Enum;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.ResourceConfig.ViewModel.DatabaseViewModel;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Resource;


namespace ZALVIRIO.SCADA.ResourceConfig.View.DatabaseView
{
    public partial class SqlServerConfigView : BaseMELLARIAUserControl
    {
        public SqlServerConfigViewModel DbConnetionConfig { get; set; }

        public SqlServerConfigView(SqlServerConfigViewModel sqlServerConfigViewModel)
        {
            if (sqlServerConfigViewModel == null)
                sqlServerConfigViewModel = new SqlServerConfigViewModel(new ConnectionStrResource());
            
            ViewModel = sqlServerConfigViewModel;
            InitializeComponent();

            DataContext = ViewModel;
            // Enum.GetValues returns every LoginMode member, ordered by underlying value, so
            // adding a member to the enum adds it to the combo box with no change here.
            cbloginMode.ItemsSource = Enum.GetValues(typeof(LoginMode));

            DbConnetionConfig = sqlServerConfigViewModel;
            DbConnetionConfig.ConnectSucess += ConnectSucess_Event;
            DbConnetionConfig.ConnectFailure += ConnectFailure_Event;
            this.DataContext = DbConnetionConfig;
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
        /// Gaining focus is the trigger, so tabbing into the box or clicking it both start a fresh
        /// test and reload.
        /// </summary>
        private void tablesCombox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "数据库连接中...";
            new Thread(() =>
            {
                try
                {
                    // Blocking here is on the worker thread; the UI stays responsive while the
                    // overlay is visible.
                    bool connect = DbConnetionConfig.TestConnectAsync().Result;
                    Dispatcher.Invoke(() =>
                    {
                        // Timeout path: ConnectMessage gets the timeout text and Tables is
                        // emptied, so no names from an older connection remain.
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

        /// <summary>
        /// Same flow for the databases list: Databases is emptied on timeout, and GetDatabases runs
        /// on success.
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
                            DbConnetionConfig.GetDatabases();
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
                    // Dispatched because the overlay is a UI element; runs after every outcome of
                    // the try.
                    Dispatcher.Invoke(() =>
                    {
                        AnimationConfig.Hide();
                    });
                }
            }).Start();
        }
    }
}
