/*
 * Hosts the alarm configuration module inside the workbench. Init fetches the module's data
 * object, and SetData builds the AlarmGroupViewModel on a worker thread. The tree grid is then
 * created on the UI thread through the Dispatcher, with a loading animation shown until either
 * step finishes or fails. Save persists the alarm group and any database settings, then registers
 * an HDA data source under the "AlarmServer" module key. A lazily created DatabaseConfigViewModel
 * is shared between the database dialog and Save.
 */
using System;
using System.Threading;
using System.Windows;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.AlarmConfig.ViewModel;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.View;
using ZALVIRIO.SCADA.UICore.View.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.AlarmConfig.View
{
   
    /// <summary>
    /// AlarmTreeDataGridView.xaml 的交互逻辑
    /// </summary>
    public partial class AlarmTreeDataGridView : BaseMELLARIAUserControl, IView, IUIModule
    {
        /// <summary>
        /// Name and DisplayName are set before InitializeComponent, and DisplayName is later passed
        /// to GetModuleDataObject in Init.
        /// </summary>
        public AlarmTreeDataGridView()
        {
            Name = "报警";
            DisplayName = Name;
            InitializeComponent();
        }

        /// <summary>
        /// Created on the first database-config toolbar click and reused afterwards; until then
        /// Save skips it through the null-conditional call.
        /// </summary>
        private DatabaseConfigViewModel _databaseConfigViewModel;

        /// <summary>
        /// The same key is used to look up module data in Init and to subscribe the HDA data source
        /// in Save.
        /// </summary>
        internal const string ModuleName = "AlarmServer";
        
        /// <summary>
        /// Assigned on the worker thread in SetData, so it stays null until loading succeeds; Save
        /// then only logs a trace.
        /// </summary>
        public AlarmGroupViewModel AlarmGroupViewModel { get; set; }
        /// <summary>
        /// 树图
        /// </summary>
        private CustomTreeDataGridView CustomTree { get; set; }

        /// <summary>
        /// Type name and assembly name separated by a comma; passed as the module id to
        /// GetModuleDataObject.
        /// </summary>
        public string Id { get; set; } = "ZALVIRIO.SCADA.AlarmConfig.View.AlarmTreeDataGridView,ZALVIRIO.SCADA.AlarmConfig.dll";
        public string DisplayName { get; set; }

        /// <summary>
        /// Raised by SaveClick when the tree grid's save button is pressed; the host decides what
        /// happens next.
        /// </summary>
        public event EventHandler NotifySave;
        public static string CurrentProjectPath;

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            NotifySave.Invoke(this, EventArgs.Empty);
        }

        public string ProjectPath { get; set; }

        /// <summary>
        /// Errors from any step are logged rather than rethrown, so a failed save leaves the view
        /// usable.
        /// </summary>
        public void Save()
        {
            if (AlarmGroupViewModel != null)
            {
                try
                {
                    AlarmGroupViewModel?.SaveModel();
                    _databaseConfigViewModel?.SaveModel();
                    // Looks up the "HDA" plugin of the current project; the "as" cast gives null
                    // if the entry is not an HDAServer.
                    HDAServer server = ServerHostManager.GetServerHost().Project.PlugIns["HDA"] as HDAServer;

                    // If the alarm group has no database config yet, a new InfluxDB-based config
                    // is created just for this data source.
                    DataSource obj = HDAConfigHelper.CreateNewDataSourcebyModuleSubscribe(ModuleName, AlarmGroupViewModel.DatabaseConfig??DatabaseConfigViewModel.CreateNewDatabaseConfigWithInfluxDb());
                    // An empty or missing retention policy name is replaced with "Alarm".
                    if (string.IsNullOrEmpty(obj?.DatabaseConfig?.DatabaseStrategies?.RpName))
                    {
                        obj.DatabaseConfig.DatabaseStrategies.RpName = "Alarm";
                    }
                    HDAConfigHelper.AddDataSource(obj, server, true); 


                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                }
            }
            else
            {
                Logger.Trace("ViewModel为null");
            }
        }

        public void Close()
        {
            TemplatesDataGridViewModel.ResetInstance();
        }

        /// <summary>
        /// Only builds the view when the workbench returns data for this module id; otherwise the
        /// control stays empty.
        /// </summary>
        public void Init(params object[] paramers)
        {
            object moduleDataObj = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName, paramers);
            if (moduleDataObj != null)
                SetData(moduleDataObj);

        }

        /// <summary>
        /// Any object that is not an AlarmServer is ignored silently.
        /// </summary>
        private void SetData(object alarmServerObj)
        {
            if (alarmServerObj is AlarmServer alarmServer)
            {
                AnimationConfig.Show();
                AnimationConfig.MsgContent = "正在加载中...";
                // Building the view model off the UI thread keeps the window responsive; every
                // control creation below is marshalled back through the Dispatcher.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        AlarmGroupViewModel = new AlarmGroupViewModel(alarmServer);
                        // Dispatcher.Invoke blocks the worker until the tree is built and
                        // DataContext is set.
                        this.Dispatcher.Invoke(() =>
                        {
                            CustomTree = new CustomTreeDataGridView(AlarmGroupViewModel.CustomTreeViewModel);
                            CustomTree.Init<AlarmDatagridViewModel, AlarmItemViewModel>();
                            CustomTree.CustomTreeView.TreeView.MinWidth = 200;
                            CustomTree.SaveTreeDataGridButtonClick += SaveClick;
                            // The database button is only added when ShowDatabaseCol allows it;
                            // otherwise DataGridView_DatabaseConfigEvent is unreachable.
                            if (DatabaseConfigViewModel.ShowDatabaseCol())
                            {
                                CustomTree.CustomDataGridView.AddToolbarButton(new UICommand(DataGridView_DatabaseConfigEvent, null, null, "数据库配置"){IconType = IconType.Database});
                            }
                            this.mainGrid.Children.Add(CustomTree);
                            this.DataContext = AlarmGroupViewModel;
                        });
                    }
                    catch (Exception e)
                    {
                        // Reports failures from both the view model constructor and the UI
                        // construction.
                        ScadaWorkbenchManager.ShowException(e);
                        Logger.Error(e.ToString());
                    }
                    finally
                    {
                        // Runs on success and failure alike, so the loading animation is always
                        // hidden.
                        this.Dispatcher.Invoke(() =>
                        {
                            AnimationConfig.Hide();
                        });
                    }
                });
                thread.Start();
            }
        }

        private object DataGridView_DatabaseConfigEvent(object[] paremeters)
        {
            if (_databaseConfigViewModel == null)
            {
                _databaseConfigViewModel = new DatabaseConfigViewModel(AlarmGroupViewModel.DatabaseConfig, "Alarm");
            }
            DatabaseConfigView view = new DatabaseConfigView(_databaseConfigViewModel, false);
            // Only a true dialog result copies the connection and strategy edits into their parent
            // view models and flags the group as modified. That flag is what marks a save as
            // pending.
            if (ScadaWindowManager.ShowWindow(view.CreateWindowSetting()).Value)
            {
                view.DatabaseConnectConfigView.ViewModel.SaveParentViewModel();
                view.DatabaseStrategyView.ViewModel.SaveParentViewModel();
                AlarmGroupViewModel.IsModify = true;
            }
            // The UICommand callback returns no result.
            return null;
        }
    }
     
}
