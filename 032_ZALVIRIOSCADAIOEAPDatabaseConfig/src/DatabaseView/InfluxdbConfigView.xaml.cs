/*
 * Drives a WPF panel where the user picks a database and a table from combo boxes whose lists live
 * in InfluxdbConfigViewModel. The constructor takes or creates the view model, makes it the
 * DataContext and subscribes to its ConnectSucess and ConnectFailure events, which pop up a
 * workbench message. Focusing either combo box shows AnimationConfig and runs TestConnectAsync on
 * a new thread. It then returns to the UI thread through the Dispatcher to load the list or empty
 * it, and hides AnimationConfig in a finally block.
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
    /// InfluxdbConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class InfluxdbConfigView : BaseMELLARIAUserControl
    {
        /// <summary>
        /// 数据库链接配置Model
        /// </summary>
        public  InfluxdbConfigViewModel DbConnetionConfig { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="influxdbConfigViewModel">数据库链接配置Model</param>
        public InfluxdbConfigView(InfluxdbConfigViewModel influxdbConfigViewModel)
        {
            // A null argument is replaced by a new view model over a fresh ConnectionStrResource,
            // so DbConnetionConfig is never null once the constructor finishes.
            if (influxdbConfigViewModel == null)
            {
                influxdbConfigViewModel = new InfluxdbConfigViewModel(new ConnectionStrResource());
            }
            // Assigned before InitializeComponent so that bindings created while the XAML loads
            // already find the view model.
            this.ViewModel = influxdbConfigViewModel;
            InitializeComponent();
            this.DataContext = this.ViewModel;
            DbConnetionConfig = influxdbConfigViewModel;
            DbConnetionConfig.ConnectSucess += ConnectSucess_Event;
            DbConnetionConfig.ConnectFailure += ConnectFailure_Event;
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

        #region InfluxDb配置全局事件
        /// <summary>
        /// 连接到表事件
        /// </summary>
        /// <param name="sender">控件发送方对象实体</param>
        /// <param name="e">Routed事件数据实例</param>
        private void tablesCombox_GotFocus(object sender, RoutedEventArgs e)
        {
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "数据库连接中...";
            // A dedicated thread keeps the UI responsive. Blocking on Result below stalls only
            // this worker, and a fault from TestConnectAsync arrives wrapped in an
            // AggregateException that the catch handles.
            new Thread(() =>
            {
                try
                {
                    var connect = DbConnetionConfig.TestConnectAsync().Result;
                    // Invoke runs the list update on the UI thread and waits for it, because the
                    // bound properties feed controls owned by that thread. With no Dispatcher the
                    // update is skipped.
                    Dispatcher?.Invoke(() =>
                    {
                        if (connect)
                        {
                            //清空数据
                            DbConnetionConfig.ConnectMessage = string.Empty;
                            DbConnetionConfig?.GetTables();
                        }
                        else
                        {
                            // A false result empties Tables so the drop-down keeps no entries from
                            // an earlier connection.
                            DbConnetionConfig.ConnectMessage = "连接超时!";
                            DbConnetionConfig.Tables = new System.Collections.Generic.List<string>();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Also catches exceptions thrown by GetTables inside the Invoke call, which
                    // Invoke rethrows on this worker thread.
                    ScadaWorkbenchManager.ShowException(ex);
                    Logger.Error(ex.ToString());
                }
                finally 
                {
                    // Runs on success, failure and exception alike, so the indicator shown at the
                    // start is always hidden again.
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
            // Same flow as the table handler, except that success loads database names through
            // GetDatabases and failure empties Databases.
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
                            DbConnetionConfig?.GetDatabases();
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
