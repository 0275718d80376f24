/*
 * Hosts the event and notification configuration screen: a tree on the left and a grid for the
 * selected tree node. Init looks up the module's data object. If that object is an EventServer,
 * the view model is built on a worker thread while a loading animation shows, and the tree is then
 * built on the UI thread. Choosing a tree node replaces the grid with one that matches the node's
 * type. Each grid's save button either hands the save to NotifySave subscribers or calls Save,
 * which stores the model and then registers a NotificationServer data source with the HDA plug-in.
 */
using ZALVIRIO.SCADA.CustomEvent;
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.NotificationConfig.ViewModel;

using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Threading;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.UICore.View.ViewModel;
using ZALVIRIO.SCADA.UICore.View;
using ZALVIRIO.SCADA.Notification;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Common;
using CustomTreeView = ZALVIRIO.SCADA.UICommon.View.CustomTreeView;

namespace ZALVIRIO.SCADA.NotificationConfig.View
{
    /// <summary>
    /// EventConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class EventConfigView : BaseMELLARIAUserControl, IView, IUIModule
    {

        /// <summary>
        /// This is passed to GetModuleDataObject as the module name.
        /// </summary>
        internal const string ModuleName = "EventServer";
        /// <summary>
        /// Used both as the name of the database configuration and as the fallback retention-policy
        /// name when saving.
        /// </summary>
        internal const string NotificationName = "Notification";
        public EventConfigView()
        {
            this.InitializeComponent();
        }
        public EventServerViewModel ViewModel { get; set; }
        public CustomTreeView CustomTreeView { get; set; }
        public CustomDataGridView EventDataGridView { get; set; }

        public string DisplayName { get; set; }

        public event EventHandler NotifySave;

        /// <summary>
        /// This identifier is passed to GetModuleDataObject along with DisplayName.
        /// </summary>
        public string Id { get; set; } = "ZALVIRIO.SCADA.NotificationConfig.EventConfigView,ZALVIRIO.SCADA.NotificationConfig.dll";

        public void Close()
        {
        }
        public void Init(params object[] paramers)
        {
            // If the lookup returns null, the view stays empty and ViewModel remains null.
            object mc = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName, paramers);
            if (mc != null)
            {
                SetData(mc);
            }
        }
        #region 初始化数据
        private void SetData(object eventServerObj)
        {
            // Any object that is not an EventServer leaves the view unloaded, with no animation
            // and no thread.
            EventServer eventServer = eventServerObj as EventServer;
            CustomEventServer customEventServer = null;
            if (eventServer != null)
            {
                this.AnimationConfig.Show();
                this.AnimationConfig.MsgContent = "正在加载中...";
                NotificationServer notificationServer = ServerHostManager.GetServerHost().Project.Objects["NotificationServer"] as NotificationServer;
                // The custom event server is optional; when the project has no such key, null is
                // passed to the view model.
                if (ServerHostManager.GetServerHost().Project.Objects.ContainsKey("CustomEventServer"))
                {
                    customEventServer = ServerHostManager.GetServerHost().Project.Objects["CustomEventServer"] as CustomEventServer;
                }
                // The view model is built off the UI thread so the loading animation keeps
                // running. Anything that touches controls is pushed back through
                // Dispatcher.Invoke, because WPF controls may only be used on their own thread.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        ViewModel = new EventServerViewModel(eventServer, notificationServer, customEventServer);
                        // With this callback in place, the view model can show or hide the
                        // notification rules panel through NotificationItemChanged.
                        ViewModel.NotificationItemChanged = NotificationItemChanged;
                        this.Dispatcher.Invoke(() =>
                        {
                            this.CustomTreeView = new CustomTreeView(ViewModel.CustomTreeViewModel);
                            this.CustomTreeView.TreeViewSelectedItemChangeHandler += TreeViewChangeSelectedItem;
                            tree.Children.Add(this.CustomTreeView);
                            this.DataContext = ViewModel;
                        });
                    }
                    catch (Exception ex)
                    {
                        // The error is shown and logged here rather than thrown. An unhandled
                        // exception on a worker thread would end the process.
                        ScadaWorkbenchManager.ShowException(ex);
                        ZALVIRIO.SCADA.Common.Log.Logger.Error(ex.ToString());
                    }
                    finally
                    {
                        // Running this in finally hides the animation whether loading succeeded or
                        // failed.
                        this.Dispatcher.Invoke(() => { this.AnimationConfig.Hide(); });
                    }
                });
                thread.Start();
            }
        }
        /// <summary>
        /// Each branch matches one tree-node type to one collection type and one column type. The
        /// grid is replaced only when the node's DataCollection has the expected type.
        /// </summary>
        private void TreeViewChangeSelectedItem(object obj)
        {
            if (obj == null) return;
            if (obj is TreeNodeViewModel treeNodeViewModel)
            {
                // The old grid's save button is detached so it cannot trigger SaveClick once it is
                // no longer shown.
                if (EventDataGridView != null)
                {
                    this.EventDataGridView.SaveButtonClick -= SaveClick;
                }
                if (treeNodeViewModel.DataCollection is EventItemsViewModel eventItemsViewModel)
                {
                    this.EventDataGridView = new CustomDataGridView(eventItemsViewModel);
                    this.EventDataGridView.CreateCol<EventItemViewModel>();
                    this.EventDataGridView.SaveButtonClick += SaveClick;
                    // Clearing first keeps exactly one grid in the host panel.
                    this.grid.Children.Clear();
                    this.grid.Children.Add(this.EventDataGridView);
                    this.EventDataGridView.SetDataContext(eventItemsViewModel);
                }
            }
            else if (obj is ZALVIRIO.SCADA.NotificationConfig.ViewModel.CustomEvent.CustomEventTreeNodeViewModel customeventTreeNodeViewModel)
            {
                if (EventDataGridView != null)
                {
                    this.EventDataGridView.SaveButtonClick -= SaveClick;
                }
                if (customeventTreeNodeViewModel.DataCollection is ZALVIRIO.SCADA.NotificationConfig.ViewModel.CustomEvent.CustomEventItemsViewModel customeventItemsViewModel)
                {
                    this.EventDataGridView = new CustomDataGridView(customeventItemsViewModel);
                    this.EventDataGridView.CreateCol<ZALVIRIO.SCADA.NotificationConfig.ViewModel.CustomEvent.CustomEventItemViewModel>();
                    this.EventDataGridView.SaveButtonClick += SaveClick;
                    this.grid.Children.Clear();
                    this.grid.Children.Add(this.EventDataGridView);
                    this.EventDataGridView.SetDataContext(customeventItemsViewModel);
                }
            }
            else if (obj is TreeNodeNotificationViewModel treeNodeNotificationViewModel)
            {
                if (EventDataGridView != null)
                {
                    this.EventDataGridView.SaveButtonClick -= SaveClick;
                }
                if (treeNodeNotificationViewModel.DataCollection is NotificationItemsViewModel notificationItemsViewModel)
                {
                    this.EventDataGridView = new CustomDataGridView(notificationItemsViewModel);
                    this.EventDataGridView.CreateCol<NotificationBaseItemViewModel>();
                    this.EventDataGridView.SaveButtonClick += SaveClick;
                    this.grid.Children.Clear();
                    this.grid.Children.Add(this.EventDataGridView);
                    this.EventDataGridView.SetDataContext(notificationItemsViewModel);
                }
            }
            else if (obj is TreeNodeRecordViewModel treeNodeRecordViewModel)
            {
                if (EventDataGridView != null)
                {
                    this.EventDataGridView.SaveButtonClick -= SaveClick;
                }
                if (treeNodeRecordViewModel.DataCollection is NotificationRulesViewModel notificationRulesViewModel)
                {
                    this.EventDataGridView = new CustomDataGridView(notificationRulesViewModel);
                    this.EventDataGridView.CreateCol<NotificationRuleViewModel>();
                    this.EventDataGridView.SaveButtonClick += SaveClick;
                    // The database configuration button is added to the toolbar only when
                    // ShowDatabaseCol returns true.
                    if (DatabaseConfigViewModel.ShowDatabaseCol())
                    {
                        this.EventDataGridView.AddToolbarButton(new UICommand(new DelegateCommand(DataGridView_DatabaseConfigEvent), null, null, "数据库配置")
                        {
                            IconType = IconType.Database
                        });
                    }
                    this.grid.Children.Clear();
                    this.grid.Children.Add(this.EventDataGridView);
                    this.EventDataGridView.SetDataContext(notificationRulesViewModel);
                }
                // A null argument takes the else branch in NotificationItemChanged, which
                // collapses the notification rules panel whenever a record node is chosen.
                NotificationItemChanged(null);
            }
        }
        /// <summary>
        /// The DatabaseConfigViewModel is created on first use and kept on the view model, so edits
        /// carry over between openings. Changes are written back only when the dialog returns true:
        /// first the connection settings, then the strategy settings, and then the record node is
        /// marked modified so the change gets saved.
        /// </summary>
        private object DataGridView_DatabaseConfigEvent(object[] paremeters)
        {
            if (ViewModel.DatabaseConfigViewModel == null)
            {
                ViewModel.DatabaseConfigViewModel = new DatabaseConfigViewModel(ViewModel.TreeNodeRecordViewModel.DatabaseConfig, NotificationName);
            }
            DatabaseConfigView databaseConfigView = new DatabaseConfigView(ViewModel.DatabaseConfigViewModel, false);
            if (ScadaWindowManager.ShowWindow(databaseConfigView.CreateWindowSetting()).Value)
            {
                databaseConfigView.DatabaseConnectConfigView.ViewModel?.SaveParentViewModel();
                databaseConfigView.DatabaseStrategyView.ViewModel?.SaveParentViewModel();
                ViewModel.TreeNodeRecordViewModel.IsModify = true;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// If anything subscribes to NotifySave, the save is left to it; otherwise the view saves
        /// itself.
        /// </summary>
        private void SaveClick(object sender, RoutedEventArgs e)
        {
            if (this.NotifySave == null)
            {
                this.Save();
            }
            else
            {
                this.NotifySave(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The model is saved first, and only then is the HDA data source rebuilt. The record
        /// node's database configuration is used, or a new InfluxDb configuration when it has none.
        /// The source is then added to the HDA plug-in, passing true.
        /// </summary>
        public void Save()
        {
            if (this.ViewModel != null)
            {
                try
                {
                    this.ViewModel.SaveModel();
                    HDAServer hdaServer = ServerHostManager.GetServerHost().Project.PlugIns["HDA"] as HDAServer;
                    var dataSource = HDAConfigHelper.CreateNewDataSourcebyModuleSubscribe("NotificationServer", ViewModel.TreeNodeRecordViewModel.DatabaseConfig ?? DatabaseConfigViewModel.CreateNewDatabaseConfigWithInfluxDb());
                    //default policy config
                    if(string.IsNullOrEmpty(dataSource?.DatabaseConfig?.DatabaseStrategies?.RpName))
                    {
                        dataSource.DatabaseConfig.DatabaseStrategies.RpName = NotificationName;
                    }
                    HDAConfigHelper.AddDataSource(dataSource, hdaServer, true);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                // This is reached when Init never loaded an EventServer; nothing is saved, and
                // only an info log entry is written.
                Common.Log.Logger.Info("ViewModel为null");
            }
        }

        #region 通知事件配置子界面

        //通知任务的操作按钮
        public void NotificationItemChanged(ZALVIRIO.SCADA.UICommon.ViewModel.BaseViewModel baseViewModel)
        {
            // The panel is cleared on every call, so it holds at most one rules grid. A
            // NotificationBaseItemViewModel shows its rules; anything else, null included,
            // collapses the panel.
            this.config.Children.Clear();
            if (baseViewModel is NotificationBaseItemViewModel baseItemViewModel)
            {
                this.config.Visibility = Visibility.Visible;
                CustomDataGridView dataGridView = new CustomDataGridView(baseItemViewModel.NotificationRulesViewModel);
                dataGridView.CreateCol<NotificationRuleViewModel>();
                this.config.Children.Add(dataGridView);
            }
            else
            {
                this.config.Visibility = Visibility.Collapsed;
            }
        }
        #endregion 通知事件配置子界面
    }
}
