/*
 * Hosts the aggregation settings of an HDAServer module inside the workbench. Init asks
 * ScadaWorkbenchExtension for the module's data object. If that object is an HDAServer, SetData
 * builds AggregationsViewModel on a worker thread, then creates the data grid, its two toolbar
 * commands and the data context on the UI thread. The toolbar commands open modal dialogs, and a
 * committed dialog writes its result back into that view model and marks it as modified. Saving
 * goes through SaveClick, which hands off to a NotifySave subscriber if one exists and otherwise
 * calls Save itself.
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

namespace ZALVIRIO.SCADA.HDAConfig.View
{
    /// <summary>
    /// AggregationsConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class AggregationsConfigView : BaseMELLARIAUserControl, IView, IUIModule
    {
        /// <summary>
        /// Identifier in type-name,assembly form, passed with DisplayName and ModuleName to look up
        /// this module's data object in Init.
        /// </summary>
        public string Id { get; set; } = "ZALVIRIO.SCADA.HDAConfig.View.AggregationsConfigView,ZALVIRIO.SCADA.HDAConfig.dll";
        /// <summary>
        /// Module key handed to GetModuleDataObject; the view only fills in when the returned
        /// object is an HDAServer.
        /// </summary>
        internal const string ModuleName = "HDAServer";//Usercontrol中使用

        public AggregationsConfigView()
        {
            // DisplayName copies Name here, so both carry the same caption unless a caller later
            // sets DisplayName.
            Name = "数据聚合";
            DisplayName = Name;
            InitializeComponent();
        }

        public string DisplayName { get; set; }

        private CustomDataGridView _DataGridView { get; set; }

        private UICommand _dbConfigUICommand { get; set; }
        private UICommand _rpConfigUICommand { get; set; }
        public event EventHandler NotifySave;
        public void Close()
        {

        }

        /// <summary>
        /// A null lookup result leaves the view empty: SetData is not called and no loading
        /// animation is shown.
        /// </summary>
        public void Init(params object[] paramers)
        {
            var dataObj = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName, paramers);
            if (dataObj != null)
            {
                SetData(dataObj);
            }
        }
        private void SetData(object hdaServerObj)
        {
            // Any other object type is ignored, so the view stays blank and the animation never
            // starts.
            if (hdaServerObj is HDAServer hdaServer)
            {
                AnimationConfig.Show();
                AnimationConfig.MsgContent = "正在加载中...";
                // The view model is built on a separate thread so loading does not block the UI;
                // only the controls are created back on the dispatcher.
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        this.ViewModel = new AggregationsViewModel(hdaServer);
                        // Invoke blocks the worker until the UI work finishes, because controls
                        // must be created on the dispatcher thread that owns this view. Errors
                        // inside are logged here and never reach the outer catch, so that catch
                        // only reports failures from building the view model or from dispatching.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                _DataGridView = new CustomDataGridView(ViewModel as AggregationsViewModel);
                                _DataGridView.CreateCol<AggregationViewModel>();
                                _DataGridView.SaveButtonClick += SaveClick;
                                _dbConfigUICommand = new UICommand(OpenDBConfig, CanOpenDBConfig, null, "数据库配置") { IconType = IconType.配置 };
                                _rpConfigUICommand = new UICommand(OpenRPConfig, CanOpenRPConfig, null, "保留策略") { IconType = IconType.数据库 };
                                _DataGridView.AddToolbarButton(_dbConfigUICommand);
                                _DataGridView.AddToolbarButton(_rpConfigUICommand);
                                this.grid.Children.Add(_DataGridView);
                                this.DataContext = ViewModel;

                            }
                            catch (Exception ex)
                            {
                                Logger.Exception(ex);
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        ScadaWorkbenchManager.ShowException(ex);
                        Logger.Error(ex.ToString());
                    }
                    finally
                    {
                        // Runs on both success and failure, so the loading animation is always
                        // hidden once the worker ends.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            AnimationConfig.Hide();
                        }));
                    }
                }));
                thread.Start();
            }
        }
        #region 按钮事件
        /// <summary>
        /// Returns true unconditionally, so neither this check nor CanOpenRPConfig ever disables
        /// its button.
        /// </summary>
        private bool CanOpenDBConfig()
        {
            return true;
        }
        /// <summary>
        /// Opens the database settings dialog for the aggregation source. A missing DatabaseConfig
        /// is replaced by a new one, and an empty retention policy name falls back to Tag: RpName
        /// null gives Tag, while RpName Daily stays Daily. A cancelled dialog or a null result
        /// leaves the view model unchanged. Any exception is logged as a warning and shown as a
        /// message, and the method always returns null.
        /// </summary>
        private object OpenDBConfig(object[] paremeters)
        {

            //加载窗体
            try
            {
                var aggregationsViewModel = ViewModel as AggregationsViewModel;
                var databaseConfig = aggregationsViewModel.DatabaseConfig == null
                    ? new DatabaseConfig() : aggregationsViewModel.DatabaseConfig;
                var rpName = string.IsNullOrEmpty(databaseConfig.DatabaseStrategies.RpName)
                   ? "Tag" : databaseConfig.DatabaseStrategies.RpName;
                var view = new DatabaseConfigView(new DatabaseConfigViewModel(databaseConfig, rpName), true);
                var setting = view.CreateWindowSetting();
                setting.Width = 400;
                var result = ScadaWindowManager.ShowWindow(setting);
                if (result == null)
                    return null;

                if (result.Value)
                {
                    // Saving goes from the nested connection view out to the outer view model,
                    // whose Model is then read back below.
                    view.DatabaseConnectConfigView.ViewModel.SaveParentViewModel();
                    view.DatabaseConnectConfigView.ViewModel.SaveModel();
                    view.ViewModel.SaveModel();
                  
                    // The as cast yields null if Model is not a DatabaseConfig; IsModify is then
                    // set to mark the aggregation view model as changed.
                    aggregationsViewModel.DatabaseConfig = view.ViewModel.Model as DatabaseConfig;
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
        private bool CanOpenRPConfig()
        {
            return true;
        }

        private object OpenRPConfig(object[] paremeters)
        {
            // The retention policy dialog works on DesDatabaseConfig, not on the source
            // DatabaseConfig that OpenDBConfig edits.
            var rPConfigView = new RPConfigView(new RPItemsViewModel((ViewModel as AggregationsViewModel).DesDatabaseConfig));
            var dialogResult = ScadaWorkbenchManager.ShowWindow(rPConfigView.CreatSetting());
            // Only an explicit true marks the view model modified; false or null leaves it as it
            // is.
            if (dialogResult == true)
            {
                ViewModel.IsModify = true;
            }
            return null;
        }
        /// <summary>
        /// With no NotifySave subscriber the view saves itself. With a subscriber, it raises the
        /// event instead and does not call Save, leaving the save to the subscriber.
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
            // A null view model, for example when Init never found an HDAServer, is only logged;
            // exceptions from SaveModel are rethrown to the caller.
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
                Logger.Warn("ViewModel为null");
            }
        }

    }
}
