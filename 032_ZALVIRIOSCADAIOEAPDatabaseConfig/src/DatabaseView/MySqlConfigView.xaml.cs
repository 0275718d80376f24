/*
 * Drives a WPF panel where the user picks a database and a table from combo boxes whose contents
 * come from MySqlConfigViewModel. The constructor ensures a view model exists, binds it as
 * DataContext and hooks its ConnectSucess and ConnectFailure events to workbench pop-ups. Each
 * combo box focus event tests the connection on a background thread while AnimationConfig covers
 * the wait. Then, on the UI thread, it either loads the matching list or clears it and puts a
 * timeout message in ConnectMessage.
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
    /// MySqlConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class MySqlConfigView : BaseMELLARIAUserControl
    {
        /// <summary>
        /// 数据库链接配置Model
        /// </summary>
        public  MySqlConfigViewModel DbConnetionConfig { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="mySqlConfigViewModel">数据库连接配置Model</param>
        public MySqlConfigView(MySqlConfigViewModel mySqlConfigViewModel)
        {
            // Falling back to a default view model lets the panel open without a supplied
            // configuration. Every handler below relies on DbConnetionConfig being set.
            if (mySqlConfigViewModel == null)
            {
                mySqlConfigViewModel = new MySqlConfigViewModel(new ConnectionStrResource());
            }
            this.ViewModel = mySqlConfigViewModel;
            // ViewModel is set before the XAML loads and DataContext right after, so bindings
            // resolve against the same object the handlers update.
            InitializeComponent();
            this.DataContext = this.ViewModel;
            DbConnetionConfig = mySqlConfigViewModel;
            // These pop-ups appear only when the view model raises its events. The focus handlers
            // report their outcome through ConnectMessage instead.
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

        #region MySql配置全局事件
        /// <summary>
        /// 连接到表事件
        /// </summary>
        /// <param name="sender">控件发送方对象实体</param>
        /// <param name="e">Routed事件数据实例</param>
        private void tablesCombox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Shown on the UI thread before the worker starts, so the indicator covers the whole
            // connection test.
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "数据库连接中...";
            new Thread(() =>
            {
                try
                {
                    // Blocks only this worker thread until the test task completes, yielding the
                    // boolean that picks the branch below.
                    var connect = DbConnetionConfig.TestConnectAsync().Result;
                    // Property changes must happen on the UI thread, so the result is marshalled
                    // there. Invoke is synchronous, so the finally block runs only after the list
                    // work is done.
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
                            // On failure the table list is replaced with an empty one, and the
                            // message tells the user why the drop-down is empty.
                            DbConnetionConfig.ConnectMessage = "连接超时!";
                            DbConnetionConfig.Tables = new System.Collections.Generic.List<string>();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Errors from the test or from GetTables are shown to the user and logged
                    // instead of ending the thread unhandled.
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
            // Mirrors the table handler: success calls GetDatabases and failure resets Databases
            // to an empty list.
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
