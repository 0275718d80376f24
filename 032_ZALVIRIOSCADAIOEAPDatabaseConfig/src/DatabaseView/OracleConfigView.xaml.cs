/*
 * Drives a WPF panel that configures a connection through database, table and tablespace combo
 * boxes backed by OracleConfigViewModel. The constructor ensures a view model exists, binds it as
 * DataContext and routes its ConnectSucess and ConnectFailure events to workbench messages.
 * Focusing the table or tablespace box runs TestConnectAsync on a new thread, with AnimationConfig
 * shown meanwhile and hidden in a finally block. It then, on the UI thread, loads the list or sets
 * a timeout message. Focusing the database box calls GetDatabases directly on the UI thread, with
 * no connection test and no indicator.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel.DatabaseViewModel;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.DatabaseView
{
    /// <summary>
    /// OracleConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class OracleConfigView : BaseMELLARIAUserControl
    {
        /// <summary>
        /// 数据库链接配置Model
        /// </summary>
        public  OracleConfigViewModel DbConnetionConfig;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="oracleConfigViewModel">数据库链接配置项Model</param>
        public OracleConfigView(OracleConfigViewModel oracleConfigViewModel)
        {
            // A null argument yields a default view model, so the field below is set for every
            // constructed view.
            if (oracleConfigViewModel == null)
            {
                oracleConfigViewModel = new OracleConfigViewModel(new ConnectionStrResource());
            }
            this.ViewModel = oracleConfigViewModel;
            // Runs after ViewModel is assigned, so the XAML bindings created here resolve against
            // it.
            InitializeComponent();
            this.DataContext = this.ViewModel;
            DbConnetionConfig = oracleConfigViewModel;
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

        #region Oracle配置全局事件
        /// <summary>
        /// 连接到表事件
        /// </summary>
        /// <param name="sender">控件发送方对象实体</param>
        /// <param name="e">Routed事件数据实例</param>
        private void tablesCombox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Shown first on the UI thread; only the finally block below hides it.
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "数据库连接中...";
            new Thread(() =>
            {
                try
                {
                    // Runs on the worker, so waiting on Result keeps the UI responsive while the
                    // connection is tested. A thrown fault reaches the catch as an
                    // AggregateException.
                    var connect = DbConnetionConfig.TestConnectAsync().Result;
                    // Bound lists and ConnectMessage are changed on the UI thread. Invoke waits,
                    // so the indicator is hidden only after the list is loaded.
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
                            DbConnetionConfig.ConnectMessage = "连接超时!";
                            DbConnetionConfig.Databases = new List<string>();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Reports and logs any failure from the test or from loading, so the worker
                    // thread never ends with an unhandled exception.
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
            // The null check only matters if the public field is cleared from outside. Whatever
            // time GetDatabases takes is spent on the UI thread.
            if(DbConnetionConfig!=null)
            {
                DbConnetionConfig.GetDatabases();
            }
        }
        #endregion

        #region 空间Combox
        /// <summary>
        /// Loads tablespace names with the same test-then-dispatch pattern as the table handler. On
        /// failure, TableSpaces becomes an empty list.
        /// </summary>
        private void spacesCombox_GotFocus(object sender, RoutedEventArgs e)
        {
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
                            DbConnetionConfig?.GetTableSpaces();
                        }
                        else
                        {
                            DbConnetionConfig.ConnectMessage = "连接超时!";
                            DbConnetionConfig.TableSpaces = new List<string>();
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
                    // Hides the indicator on every path, including a thrown exception.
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
