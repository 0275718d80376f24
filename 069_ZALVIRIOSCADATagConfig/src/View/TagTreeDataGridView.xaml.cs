/*
 * Shows the tag dictionary as a tree plus data grid and acts as a workbench module. The
 * constructors (only in the SMOM environment) or Init fetch the module's data object. SetData
 * accepts it only as a TagServer: it builds the view model on a worker thread, then builds and
 * wires the grid on the UI thread behind a loading animation. Grid saves go to NotifySave
 * subscribers if there are any, otherwise to Save. Database configuration appears only when
 * ShowDatabaseCol allows. Close resets the static TagViewOpened flag.
 */
namespace ZALVIRIO.SCADA.TagConfig.View
{
    using ZALVIRIO.SCADA.Common;
    using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
    using ZALVIRIO.SCADA.Common.Log;
    using ZALVIRIO.SCADA.Tag;
    using ZALVIRIO.SCADA.TagConfig.ViewModel;
    using ZALVIRIO.SCADA.UICommon.Businesses;
    using ZALVIRIO.SCADA.UICommon.Controls;
    using ZALVIRIO.SCADA.UICommon.Interfaces;
    using ZALVIRIO.SCADA.UICommon.View;
    using ZALVIRIO.SCADA.UICommon.WindowManage;
    using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
    using ZALVIRIO.SCADA.UICore;
    using ZALVIRIO.SCADA.UICore.Command;
    using ZALVIRIO.SCADA.UICore.Project.Model;
    using ZALVIRIO.SCADA.UICore.View;
    using ZALVIRIO.SCADA.UICore.View.ViewModel;
    using ZALVIRIO.SCADA.UICore.Workbench;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// TagTreeDataGridView.xaml 的交互逻辑
    /// </summary>
    public partial class TagTreeDataGridView : BaseMELLARIAUserControl, IView, IUIModule
    {
        /// <summary>
        /// Module key passed to GetModuleDataObject by both constructors and by Init.
        /// </summary>
        internal const string ModuleName = "TagServer";
        public static string CurrentProjectPath;

        public TagTreeDataGridViewModel ViewModel { get; set; }

        /// <summary>
        /// 变量表格
        /// </summary>
        public CustomTreeDataGridView CustomTreeDataGridView { get; set; }

        public string DisplayName { get; set; }

        public string ProjectPath { get; set; }

        /// <summary>
        /// Assembly-qualified type name of this view. It is the key for fetching module data and
        /// for registering the view with the workbench.
        /// </summary>
        public string Id { get; set; } = "ZALVIRIO.SCADA.TagConfig.View.TagTreeDataGridView,ZALVIRIO.SCADA.TagConfig.dll";

        public TagTreeDataGridView()
        {
            this.Name = "变量词典";
            this.DisplayName = this.Name;
            this.InitializeComponent();

            // 监控设置获取某个项目对应的变量词典与其他有点不一样，因为监控设置只有一个变量词典对象，无法通过路径名称等作区分，所以直接存储在全局工程对象类中，这样打开不同工程的变量词典时都能拿此数据源
            if (ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                // The parameterless constructor expects a Tuple of the data object and its
                // ProjectRecord; anything else leaves the view empty. On a match it also registers
                // this instance as an existing view for that project record.
                if (ScadaWorkbenchExtension.GetModuleDataObject(this.Id, this.DisplayName, ModuleName) is Tuple<object, ProjectRecord> tuple)
                {
                    this.SetData(tuple.Item1);
                    ScadaWorkbenchManager.AddExistedView(this.DisplayName, this.Id, this, null, tuple.Item2);
                }
            }
        }

        public TagTreeDataGridView(string projectPath)
        {
            this.Name = "变量词典";
            this.DisplayName = this.Name;
            this.InitializeComponent();

            // 监控设置获取某个项目对应的变量词典与其他有点不一样，因为监控设置只有一个变量词典对象，无法通过路径名称等作区分，所以直接存储在全局工程对象类中，这样打开不同工程的变量词典时都能拿此数据源
            if (ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                // This overload passes the project path and accepts any non-null result, leaving
                // SetData to ignore values that are not a TagServer. Unlike the parameterless
                // constructor, it does not register the view with the workbench.
                if (ScadaWorkbenchExtension.GetModuleDataObject(this.Id, this.DisplayName, ModuleName, projectPath) is object obj)
                {
                    this.SetData(obj);
                }
            }
        }

        public event EventHandler NotifySave;

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            // Subscribers to NotifySave replace the built-in Save entirely; Save runs only when
            // there are none.
            if (this.NotifySave == null)
            {
                this.Save();
                return;
            }
            this.NotifySave(this, EventArgs.Empty);
        }

        /// <summary>
        /// Save errors are shown and logged, not rethrown.
        /// </summary>
        public void Save()
        {
            // Errors are shown through the workbench and logged, so a failed save leaves the view
            // open with its current state.
            if (this.ViewModel != null)
            {
                try
                {
                    this.ViewModel.SaveModel();
                }
                catch (Exception ex)
                {
                    ScadaWorkbenchManager.ShowException(ex);
                    Logger.Error(ex.ToString());
                }
            }
            else
            {
                Logger.Info("ViewModel为null");
            }
        }

        public void Close()
        {
            // Clears the static flag that SetData sets once the grid is built, then calls the
            // static Disposed on TagDbConfigViewModel.
            TagDbConfigViewModel.TagViewOpened = false;
            TagDbConfigViewModel.Disposed();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        public void Init(params object[] paramers)
        {
            // The params array is forwarded as is. Any non-null result goes to SetData, which
            // ignores values that are not a TagServer.
            if (ScadaWorkbenchExtension.GetModuleDataObject(this.Id, this.DisplayName, ModuleName, paramers) is object obj)
            {
                this.SetData(obj);
            }
        }

        /// <summary>
        ///  设置数据源
        /// </summary>
        /// <param name="tagServerObj">数据源的为TagServer类型，是一个全局变量词典，监控设置里面为一个全局变量表格视图</param>
        public void SetData(object tagServerObj)
        {
            // Non-TagServer input, including null, returns without showing the animation or
            // touching the view.
            if (tagServerObj is TagServer tagServer)
            {
                this.AnimationConfig.Show();
                this.AnimationConfig.MsgContent = "正在加载中...";
                // The view model is constructed off the UI thread. Every step that touches WPF
                // elements is marshalled back through Dispatcher.Invoke, which blocks this worker
                // until that UI work completes.
                var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        // ViewModel is assigned on the worker thread before the UI block reads it
                        // for DataContext and the tree grid.
                        this.ViewModel = new TagTreeDataGridViewModel(tagServer);
                        this.Dispatcher.Invoke(
                            new Action(() =>
                            {
                                this.DataContext = this.ViewModel;
                                this.CustomTreeDataGridView = new CustomTreeDataGridView(this.ViewModel.CustomTreeViewModel);
                                this.CustomTreeDataGridView.Init<TagDataGridViewModel, TagViewModel>(null, false, true);
                                // Routes the tree grid's save button through SaveClick, so
                                // NotifySave subscribers can intercept it.
                                this.CustomTreeDataGridView.SaveTreeDataGridButtonClick += this.SaveClick;
                                this.CustomTreeDataGridView.CustomDataGridView.CellMouseHoverEvent += this.DataGridView_CellMouseHoverEvent;
                                // The same ShowDatabaseCol check gates both the toolbar button and
                                // the history archive column, so they appear together or not at
                                // all.
                                if (DatabaseConfigViewModel.ShowDatabaseCol())
                                {
                                    this.CustomTreeDataGridView.CustomDataGridView.AddToolbarButton(new UICommand(this.DataGridView_DatabaseConfigEvent, null, null, "数据库配置") { IconType = IconType.Configure });
                                }
                                TagDbConfigViewModel.TagViewOpened = true;
                                if (DatabaseConfigViewModel.ShowDatabaseCol())
                                {
                                    var dataGridColTextDialog = new DataGridColTextDialog("历史归档", "DispatchConfig", "DispatchConfigCommand", "DeleteDispatchConfigCommand", false, false);
                                    // Inserts the history archive column at position 6 of the
                                    // grid's columns.
                                    this.CustomTreeDataGridView.CustomDataGridView.AddCol(dataGridColTextDialog.CreateColumn(), 6);
                                }
                                this.CustomTreeDataGridView.CustomTreeView.MinWidth = 200;
                                this.mainGrid.Children.Add(this.CustomTreeDataGridView);
                            }));
                    }
                    catch (Exception ex)
                    {
                        // Catches failures from the view model constructor and, because
                        // Dispatcher.Invoke rethrows delegate exceptions, from the UI block as
                        // well.
                        ScadaWorkbenchManager.ShowException(ex);
                        Logger.Error(ex.ToString());
                    }
                    finally
                    {
                        // Runs on both success and failure, so the loading animation is always
                        // hidden.
                        this.Dispatcher.Invoke(
                            new Action(() =>
                            {
                                this.AnimationConfig.Hide();
                            }));
                    }
                }));
                // SetData returns immediately; the grid appears only after the worker finishes.
                thread.Start();
            }
        }

        /// <summary>
        /// 变量数据库配置
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object DataGridView_DatabaseConfigEvent(object[] paremeters)
        {
            // The database config view model is created lazily on first use and kept in the static
            // field for later opens.
            if (TagDbConfigViewModel.DatabaseConfigViewModel == null)
            {
                TagDbConfigViewModel.DatabaseConfigViewModel = new DatabaseConfigViewModel(TagDbConfigViewModel.DatabaseConfig, ProjectRefreshType.Tag.ToString());
            }
            var databaseView = new DatabaseConfigView(TagDbConfigViewModel.DatabaseConfigViewModel, false);
            // Sub-views save into their parent only when the dialog result is true. Otherwise
            // nothing is saved and IsModify is left unchanged.
            if (ScadaWindowManager.ShowWindow(databaseView.CreateWindowSetting()).Value)
            {
                // 配置中是否下载和清空历史归档的修改保存了，所以这两个症状在关闭编辑窗口时是不用修改的。
                // 所在这里增加保存代码，当前默认保存，这里没有增加点击取消时的取消保存功能
                databaseView.DatabaseConnectConfigView.ViewModel.SaveParentViewModel();
                databaseView.DatabaseStrategyView.ViewModel.SaveParentViewModel();

                // 置为True时，由于数据归档设置和变量词典的绿色图片会显示
                this.ViewModel.IsModify = true;
            }
            return null;
        }

        /// <summary>
        /// 鼠标移入表格单元格时进入编辑状态
        /// </summary>
        private void DataGridView_CellMouseHoverEvent(object sender, EventArgs e)
        {
            // Hovering puts a cell into edit mode only when its DataContext is a non-system
            // TagViewModel. Other senders and system tags are ignored.
            if (!(sender is DataGridCell dataGridCell))
            {
                return;
            }
            if (!(dataGridCell.DataContext is TagViewModel tagViewModel))
            {
                return;
            }
            if (tagViewModel.IsSysTag)
            {
                return;
            }
            dataGridCell.IsEditing = true;
        }
    }
}
