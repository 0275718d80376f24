/*
 * Hosts the HDA server configuration as a tree on the left and a detail grid on the right. Init
 * looks up the module's data object; if it is an HDAServer, SetData builds HDAServerViewModel on a
 * worker thread, then adds the tree and data context on the UI thread. Selecting a tree node whose
 * DataCollection is an AggregationsViewModel or an ExtionItemsViewModel replaces the grid with a
 * new one for that collection, records the collection on ViewModel and adds toolbar commands.
 * Those commands open modal dialogs that write committed database or retention settings back into
 * the selected collection and set IsModify. The extension branch also registers a data source with
 * the HDA plug-in. Saving goes to a NotifySave subscriber when one is present, otherwise to
 * ViewModel.SaveModel.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ZALVIRIO.SCADA.HDAConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICore.View.ViewModel;
using ZALVIRIO.SCADA.UICore.View;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.HDA.Common;
using CustomTreeView = ZALVIRIO.SCADA.UICommon.View.CustomTreeView;

namespace ZALVIRIO.SCADA.HDAConfig.View
{
    /// <summary>
    /// HDAConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class HDAConfigView : BaseMELLARIAUserControl, IView, IUIModule
    {
        /// <summary>
        /// Type-name,assembly identifier, passed with DisplayName and ModuleName to find this
        /// module's data object.
        /// </summary>
        public string Id { get; set; } = "ZALVIRIO.SCADA.HDAConfig.HDAConfigView,ZALVIRIO.SCADA.HDAConfig.dll";
        internal const string ModuleName = "ResourceServer";//Usercontrol中使用
        /// <summary>
        /// Set from the worker thread in SetData. The toolbar handlers read its
        /// AggregationsViewModel and ExtionItemsViewModel, which TreeViewChangeSelectedItem assigns
        /// when a node is selected.
        /// </summary>
        public HDAServerViewModel ViewModel { get; set; }
        public CustomTreeView CustomTreeView { get; set; }

        /// <summary>
        /// The grid currently shown in the right pane. It is null until the first aggregation or
        /// extension node is selected and is replaced on every such selection.
        /// </summary>
        public CustomDataGridView ContactDataGridView { get; set; }


        public HDAConfigView()
        {

            InitializeComponent();

        }

        public string DisplayName { get; set; }

        public event EventHandler NotifySave;
        public void Close()
        {

        }

        /// <summary>
        /// Nothing is loaded and no animation is shown when the lookup returns null.
        /// </summary>
        public void Init(params object[] paramers)
        {
            var dataObj = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName, paramers);
            if (dataObj != null)
            {
                SetData(dataObj);
            }
        }
        private void SetData(object hdaServerObj )
        {
            // Other object types are ignored, leaving the view empty.
            if (hdaServerObj is HDAServer hdaServer)
            {
                AnimationConfig.Show();
                AnimationConfig.MsgContent = "正在加载中...";
                // Only the view model construction runs off the UI thread; creating the tree is
                // marshalled back through Dispatcher.Invoke.
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        this.ViewModel = new HDAServerViewModel(hdaServer);

                     
                            // Invoke waits for the UI work to finish. Exceptions thrown inside it
                            // are logged here and do not reach the outer catch, so that catch
                            // reports failures from building the view model or from dispatching.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                try
                                {
                                    CustomTreeView = new CustomTreeView(ViewModel.CustomTreeViewModel, false, false);
                                    // Selection changes drive the right-hand pane through
                                    // TreeViewChangeSelectedItem.
                                    CustomTreeView.TreeViewSelectedItemChangeHandler += TreeViewChangeSelectedItem;
                                    this.tree.Children.Add(CustomTreeView);
                                    this.DataContext = ViewModel;

                                }
                                catch (Exception ex)
                                {
                                    Logger.Exception(ex);
                                }
                            }));
                    }
                    catch (Exception mainException)
                    {
                        ScadaWorkbenchManager.ShowException(mainException);
                        Logger.Error(mainException.ToString());
                    }
                    finally
                    {
                        // Always hides the loading animation, whether the load succeeded or
                        // failed.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            AnimationConfig.Hide();
                        }));
                    }
                }));
                thread.Start();
            }
        }
        /// <summary>
        /// Rebuilds the detail grid for the selected node. A null selection does nothing, and an
        /// argument that is not a TreeNodeViewModel makes the cast throw. A node whose
        /// DataCollection is neither aggregation nor extension items leaves the current grid, its
        /// handlers and the stored collections untouched.
        /// </summary>
        private void TreeViewChangeSelectedItem(object obj)
        {
            if (obj == null) return;
            var _viewModel = (TreeNodeViewModel)obj;
            // The old grid is unhooked only when it is about to be replaced, so the discarded grid
            // no longer sends save clicks to this view.
            if (ContactDataGridView != null && (_viewModel.DataCollection is AggregationsViewModel || _viewModel.DataCollection is ExtionItemsViewModel))
            {               
               this.ContactDataGridView.SaveButtonClick -= SaveClick;
            }
            // For an aggregation node the grid gets three commands. Each reads
            // ViewModel.AggregationsViewModel, which is set just below, so the commands act on the
            // collection that was selected last.
            if (_viewModel.DataCollection is AggregationsViewModel aggregationsViewModel)
            {
                this.ViewModel.AggregationsViewModel = aggregationsViewModel;
                ContactDataGridView = new CustomDataGridView(aggregationsViewModel);
                ContactDataGridView.CreateCol<AggregationViewModel>();
                ContactDataGridView.SaveButtonClick += SaveClick;
                // Clearing first keeps exactly one grid in the pane.
                this.grid.Children.Clear();
                this.grid.Children.Add(ContactDataGridView);
                ContactDataGridView.SetDataContext(aggregationsViewModel);
                // New command objects are made on every selection because the grid itself is new
                // each time.
                ContactDataGridView.AddToolbarButton(new UICommand(OpenDBConfig, CanOpenDBConfig, null, "源数据库配置") { IconType = IconType.配置 });
                ContactDataGridView.AddToolbarButton(new UICommand(OpenDesDBConfig, CanOpenDBConfig, null, "目标数据库配置") { IconType = IconType.配置 });
                ContactDataGridView.AddToolbarButton(new UICommand(OpenDesRPConfig, CanOpenRPConfig, null, "目标保留策略") { IconType = IconType.数据库 });
                return;
            }

            // For an extension node the grid gets one database command, and a data source is
            // registered with the HDA plug-in every time such a node is selected.
            if (_viewModel.DataCollection is ExtionItemsViewModel extionItemsViewModel)
            {
                this.ViewModel.ExtionItemsViewModel = extionItemsViewModel;
                ContactDataGridView = new CustomDataGridView(extionItemsViewModel);
                ContactDataGridView.CreateCol<ExtionItemViewModel>();
                ContactDataGridView.SaveButtonClick += SaveClick;
                this.grid.Children.Clear();
                this.grid.Children.Add(ContactDataGridView);
                ContactDataGridView.SetDataContext(extionItemsViewModel);
                ContactDataGridView.AddToolbarButton(new UICommand(DataGridView_DatabaseConfigEvent, null, null, "数据库配置" ) { IconType = IconType.About });
              
                //创建的同时，将订阅者信息添加到HDA中。
                var hdaServer = ServerHostManager.GetServerHost().Project.PlugIns["HDA"] as HDAServer;          
                // Falls back to a new InfluxDB-based config when the collection has none. An empty
                // retention policy name then becomes Extion: RpName null gives Extion, while
                // Hourly stays Hourly.
                var dataSource = HDAConfigHelper.CreateNewDataSourcebyModuleSubscribe("ExtionAccess"
                    , extionItemsViewModel.DatabaseConfig ?? DatabaseConfigViewModel.CreateNewDatabaseConfigWithInfluxDb());
                if (string.IsNullOrEmpty(dataSource.DatabaseConfig.DatabaseStrategies.RpName))
                {
                    dataSource.DatabaseConfig.DatabaseStrategies.RpName = "Extion";
                }
                HDAConfigHelper.AddDataSource(dataSource, hdaServer, true);
            }
            
        }
        #region 按钮事件
        /// <summary>
        /// Edits the database settings of the selected extension collection. A missing config is
        /// replaced by a new DatabaseConfig, and an empty retention policy name is shown in the
        /// dialog as ExtionAccess. A null or false dialog result changes nothing. Exceptions are
        /// logged as a warning and shown as a message, and null is always returned.
        /// </summary>
        private object DataGridView_DatabaseConfigEvent(object[] paremeters)
        {
            //加载窗体
            try
            {
                var extionItemsViewModel = ViewModel.ExtionItemsViewModel;
                var databaseConfig = extionItemsViewModel.DatabaseConfig == null
                    ? new DatabaseConfig() : extionItemsViewModel.DatabaseConfig;
                var rpName = string.IsNullOrEmpty(databaseConfig.DatabaseStrategies.RpName)
                  ? "ExtionAccess" : databaseConfig.DatabaseStrategies.RpName;
                var view = new DatabaseConfigView(new DatabaseConfigViewModel(databaseConfig, rpName), false);
                var setting = view.CreateWindowSetting();
                setting.Width = 400;
                var result = ScadaWindowManager.ShowWindow(setting);
                if (result == null)
                    return null;

                if (result.Value)
                {
                    // The nested views save before the outer view model, whose Model is read back
                    // below; the strategy view is saved only when it has a view model.
                    view.DatabaseConnectConfigView.ViewModel.SaveParentViewModel();
                    view.DatabaseStrategyView.ViewModel?.SaveParentViewModel();
                    view.DatabaseConnectConfigView.ViewModel.SaveModel();
                    view.ViewModel.SaveModel();
                  
                    extionItemsViewModel.DatabaseConfig = view.ViewModel.Model as DatabaseConfig;
                    extionItemsViewModel.DatabaseConfigViewModel = view.ViewModel;
                    extionItemsViewModel.IsModify = true;

                    // After a commit the data source is registered again with the new settings.
                    // The ?? fallback covers a Model that was not a DatabaseConfig, which leaves
                    // DatabaseConfig null.
                    var hdaServer = ServerHostManager.GetServerHost().Project.PlugIns["HDA"] as HDAServer;
                    var dataSource = HDAConfigHelper.CreateNewDataSourcebyModuleSubscribe("ExtionAccess"
                        , extionItemsViewModel.DatabaseConfig ?? DatabaseConfigViewModel.CreateNewDatabaseConfigWithInfluxDb());
                    if (string.IsNullOrEmpty(dataSource.DatabaseConfig.DatabaseStrategies.RpName))
                    {
                        dataSource.DatabaseConfig.DatabaseStrategies.RpName = "Extion";
                    }
                    HDAConfigHelper.AddDataSource(dataSource, hdaServer, true);                    

                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex.Message);
                ScadaWindowManager.ShowMessage("加载数据库信息失败!");
            }

            return null;
        }

        /// <summary>
        /// Edits the aggregation source database, always with retention policy name AggSrc. A
        /// missing config is replaced by a new DatabaseConfig, and dialog results and errors are
        /// handled as in the extension handler.
        /// </summary>
        private object OpenDBConfig(object[] paremeters)
        {
            //加载窗体
            try
            {
                var aggregationsViewModel = ViewModel.AggregationsViewModel;
                var view = new DatabaseConfigView(new DatabaseConfigViewModel(aggregationsViewModel.DatabaseConfig == null
                    ? new DatabaseConfig() : aggregationsViewModel.DatabaseConfig, "AggSrc"), true);
                var setting = view.CreateWindowSetting();
                setting.Width = 400;
                var result = ScadaWindowManager.ShowWindow(setting);
                if (result == null)
                    return null;

                if (result.Value)
                {
                    view.DatabaseConnectConfigView.ViewModel.SaveParentViewModel();
                    view.DatabaseConnectConfigView.ViewModel.SaveModel();
                    view.ViewModel.SaveModel();

                    aggregationsViewModel.DatabaseConfig = view.ViewModel.Model as DatabaseConfig;
                    // The source and destination handlers both write DatabaseConfigViewModel, so
                    // it holds whichever dialog was committed last.
                    aggregationsViewModel.DatabaseConfigViewModel = view.ViewModel;
                    aggregationsViewModel.IsModify = true;                  
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex.Message);
                ScadaWindowManager.ShowMessage("加载数据库信息失败!");
            }

            return null;
        }

        /// <summary>
        /// Works like OpenDBConfig but reads and writes DesDatabaseConfig, with retention policy
        /// name AggDes.
        /// </summary>
        private object OpenDesDBConfig(object[] paremeters)
        {
            //加载窗体
            try
            {
                var aggregationsViewModel = ViewModel.AggregationsViewModel;
                var view = new DatabaseConfigView(new DatabaseConfigViewModel(aggregationsViewModel.DesDatabaseConfig == null
                    ? new DatabaseConfig() : aggregationsViewModel.DesDatabaseConfig, "AggDes"), true);
                var setting = view.CreateWindowSetting();
                setting.Width = 400;
                var result = ScadaWindowManager.ShowWindow(setting);
                if (result == null)
                    return null;

                if (result.Value)
                {
                    view.DatabaseConnectConfigView.ViewModel.SaveParentViewModel();
                    view.DatabaseConnectConfigView.ViewModel.SaveModel();
                    view.ViewModel.SaveModel();

                    aggregationsViewModel.DesDatabaseConfig = view.ViewModel.Model as DatabaseConfig;
                    aggregationsViewModel.DatabaseConfigViewModel = view.ViewModel;
                    aggregationsViewModel.IsModify = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex.Message);
                ScadaWindowManager.ShowMessage("加载数据库信息失败!");
            }

            return null;
        }
        /// <summary>
        /// Both checks return true unconditionally, so neither command is disabled by them.
        /// </summary>
        private bool CanOpenDBConfig()
        {
            return true;
        }
        private bool CanOpenRPConfig()
        {
            return true;
        }

        /// <summary>
        /// Requires a destination config whose Config is set; without one it shows a message and
        /// opens nothing. A true dialog result sets IsModify on the server view model, not on the
        /// aggregation collection.
        /// </summary>
        private object OpenDesRPConfig(object[] paremeters)
        {
            if (ViewModel.AggregationsViewModel.DesDatabaseConfig?.Config == null)
            {
                ScadaWindowManager.ShowMessage("缺少目标数据库配置信息，请先配置目标数据库!");
                return null;
            }
            var rPConfigView = new RPConfigView(new RPItemsViewModel(ViewModel.AggregationsViewModel.DesDatabaseConfig));
            var dialogResult = ScadaWorkbenchManager.ShowWindow(rPConfigView.CreatSetting());
            if (dialogResult == true)
            {
                ViewModel.IsModify = true;
            }
            return null;
        }
        /// <summary>
        /// Hands off to a NotifySave subscriber when one exists and skips Save; without a
        /// subscriber it saves directly.
        /// </summary>
        private void SaveClick(object sender, RoutedEventArgs e)
        {
            if (NotifySave == null)
            {
                Save();
                return;
            }
            NotifySave(this, EventArgs.Empty);

        }
        #endregion




        public void Save()
        {
            // A null view model, for example before loading has finished or when no HDAServer was
            // found, is only logged at info level; exceptions from SaveModel propagate to the
            // caller.
            if (this.ViewModel != null)
            {
                try
                {
                    this.ViewModel.SaveModel();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                Logger.Info("ViewModel为null");
            }
        }

    }
}
