/*
 * Drives a database connection form whose view model is bound as DataContext and reports connect
 * outcomes through two events, each shown as a workbench message. When no view model is passed,
 * the constructor builds one over a new ConnectionStrResource. Each combo-box focus handler shows
 * a busy overlay and runs the connection test on a new thread. It then uses Dispatcher.Invoke to
 * apply the result on the UI thread: a timeout message and an empty list, or a cleared message and
 * a reload of tables or databases. The overlay is hidden in finally, so it closes on success,
 * timeout or exception.
 */
using ZALVIRIO.SCADA.Common.Log;
using System;
using System.Threading;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.ResourceConfig.ViewModel.DatabaseViewModel;
using ZALVIRIO.SCADA.Resource;

namespace ZALVIRIO.SCADA.ResourceConfig.View.DatabaseView
{
    /// <summary>
    /// InfluxdbConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class InfluxdbConfigView : BaseMELLARIAUserControl
    {
        /// <summary>
        /// Same instance as ViewModel; the worker threads read it, but its bound properties are
        /// only written inside Dispatcher.Invoke.
        /// </summary>
        public InfluxdbConfigViewModel DbConnetionConfig { get; set; }

        public InfluxdbConfigView(InfluxdbConfigViewModel influxdbConfigViewModel)
        {
            if (influxdbConfigViewModel == null)
                influxdbConfigViewModel = new InfluxdbConfigViewModel(new ConnectionStrResource());
            
            ViewModel = influxdbConfigViewModel;
            InitializeComponent();
            DataContext = ViewModel;
            DbConnetionConfig = influxdbConfigViewModel;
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
        /// Every focus repeats the connection test and reloads the table names, so the list follows
        /// the current connection settings.
        /// </summary>
        private void tablesCombox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "数据库连接中...";
            // A separate thread lets Result block on the asynchronous test without freezing the
            // UI; an exception from the test arrives wrapped in an AggregateException and lands in
            // the catch below.
            new Thread(() =>
            {
                try
                {
                    bool connect = DbConnetionConfig.TestConnectAsync().Result;
                    Dispatcher.Invoke(() =>
                    {
                        // On timeout the list is replaced with an empty one, so names from an
                        // earlier connection are not offered.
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
                    // Hiding is dispatched too, because the overlay belongs to the UI thread.
                    Dispatcher.Invoke(() =>
                    {
                        AnimationConfig.Hide();
                    });
                }
            }).Start();
        }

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
