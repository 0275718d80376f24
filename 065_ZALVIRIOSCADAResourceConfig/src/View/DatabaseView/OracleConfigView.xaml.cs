/*
 * Backs the connection form for a database type that also lists table spaces. As in the other
 * forms, a null view model is replaced by one over a new ConnectionStrResource, and its success
 * and failure events become workbench messages. The tables and table-space combo boxes test the
 * connection on a new thread behind a busy overlay. They then update the matching list and
 * ConnectMessage through Dispatcher.Invoke. The databases combo box differs: it calls GetDatabases
 * directly on the UI thread, with no connection test and no overlay.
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
    /// OracleConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class OracleConfigView : BaseMELLARIAUserControl
    {
        /// <summary>
        /// Public field rather than property, holding the same instance as ViewModel.
        /// </summary>
        public OracleConfigViewModel DbConnetionConfig;
        public OracleConfigView(OracleConfigViewModel oracleConfigViewModel)
        {
            if(oracleConfigViewModel == null)
                oracleConfigViewModel = new OracleConfigViewModel(new ConnectionStrResource());
            
            ViewModel = oracleConfigViewModel;
            InitializeComponent();
            DataContext = ViewModel;
            DbConnetionConfig = oracleConfigViewModel;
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
                    // Blocks the worker thread until the asynchronous test finishes; a thrown
                    // error reaches the catch wrapped in an AggregateException.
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
                    // The hide is dispatched from finally, so the overlay closes on every path,
                    // including exceptions.
                    Dispatcher.Invoke(() =>
                    {
                        AnimationConfig.Hide();
                    });
                }
            }).Start();
        }

        /// <summary>
        /// Synchronous and without a connection test, so any delay inside GetDatabases is spent on
        /// the UI thread.
        /// </summary>
        private void dbComboBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            DbConnetionConfig?.GetDatabases();
        }

        /// <summary>
        /// Same pattern as the tables handler, applied to TableSpaces: an empty list on timeout,
        /// GetTableSpaces on success.
        /// </summary>
        private void spacesCombox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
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
                            // Resetting to an empty list keeps table spaces from a previous
                            // connection out of the combo box.
                            DbConnetionConfig.TableSpaces = new System.Collections.Generic.List<string>();
                        }
                        else
                        {
                            DbConnetionConfig.ConnectMessage = string.Empty;
                            DbConnetionConfig?.GetTableSpaces();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Reported to the user and logged; the thread ends after the finally block.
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
