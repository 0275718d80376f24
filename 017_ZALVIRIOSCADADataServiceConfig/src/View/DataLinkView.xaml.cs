/*
 * Main data-service module view. It obtains a DataServer from the workbench and builds its view
 * model on a worker thread. The tree and the bindings are then set up on the UI thread. Selecting
 * a tree node swaps that node's own view into the detail grid. The save button only raises
 * NotifySave for the host, while Save, Close and the add/delete buttons work through the view
 * model. That view model exists only after loading has finished.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Threading;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.OPCUAServer;
using ZALVIRIO.SCADA.DataService.RabbitMQ;
using ZALVIRIO.SCADA.DataService.WebAPI;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Project.Model;
using ZALVIRIO.SCADA.UICore.Workbench;
using ScadaWorkbenchExtension = ZALVIRIO.SCADA.UICore.Workbench.ScadaWorkbenchExtension;
using CustomTreeView = ZALVIRIO.SCADA.UICommon.View.CustomTreeView;

namespace ZALVIRIO.SCADA.DataServiceConfig.View {
    /// <summary>
    ///     DataLink.xaml 的交互逻辑
    /// </summary>
    public partial class DataLinkView : BaseMELLARIAUserControl, IView, IUIModule {
        public static string CurrentProjectPath;
        private const string ModuleName = "DataService";
        private CustomTreeView _customTreeView;
        private DataLinkViewModel _dataLinkViewModel;

        /// <summary>
        /// In an SMOM environment the module data comes back as a pair. Item1 is loaded, and Item2,
        /// the project record, is used to register this view with the workbench.
        /// </summary>
        public DataLinkView() {
            Name = "互联互通";
            DisplayName = Name;
            InitializeComponent();
            if (ScadaWorkbenchManager.IsSMOMEnvironment()) {
                var moduleDataObject = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName)
                    as Tuple<object, ProjectRecord>;
                if (moduleDataObject != null) {
                    SetData(moduleDataObject.Item1);
                    ScadaWorkbenchManager.AddExistedView(DisplayName, Id, this, null, moduleDataObject.Item2);
                }
            }
        }

        /// <summary>
        /// This overload loads the data for the given project path but does not register the view.
        /// </summary>
        public DataLinkView(string projectPath) {
            Name = "互联互通";
            DisplayName = Name;
            InitializeComponent();
            if (ScadaWorkbenchManager.IsSMOMEnvironment()) {
                var dataLinkObject =
                    ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName, projectPath);
                if (dataLinkObject != null) SetData(dataLinkObject);
            }
        }

        private void Btn_Save_OnClick(object sender, RoutedEventArgs e) {
            // The host decides whether and how to save; this handler only notifies it.
            NotifySave?.Invoke(this, EventArgs.Empty);
        }

        public void Save() {
            // Depends on SetData having finished, since the view model is created there.
            _dataLinkViewModel.SaveModel();
        }

        /// <summary>
        ///     添加数据连接
        /// </summary>
        private void Button_AddDataLink_OnClick(object sender, RoutedEventArgs e) {
            // Adds a node at the same level as the current selection, so a node must already be
            // selected.
            _dataLinkViewModel.SelectedTreeNodeViewModel.AddSameLevelNode();
        }

        /// <summary>
        ///     删除数据连接
        /// </summary>
        private void Button_DeleteDataLink_OnClick(object sender, RoutedEventArgs e) {
            // Deletion happens only after the user confirms the question.
            if (ScadaWorkbenchManager.AskQuestion(
                "是否删除：" + _dataLinkViewModel.SelectedTreeNodeViewModel.Name, "提示")) {
                _dataLinkViewModel.SelectedTreeNodeViewModel.DeleteCurrentNode();
            }
        }
        #region 实现IView

        /// <inheritdoc />
        public event EventHandler NotifySave;

        /// <inheritdoc />
        public string Id { get; set; } = "ZALVIRIO.SCADA.DataServiceConfig.View.DataLinkView,ZALVIRIO.SCADA.DataServiceConfig.dll";

        /// <inheritdoc />
        public string DisplayName { get; set; }

        /// <inheritdoc />
        public string ProjectPath { get; set; }

        /// <inheritdoc />
        public void Close() {
            _dataLinkViewModel.Close();
        }
        #endregion

        #region 实现IUIModule接口

        /// <summary>
        /// Any parameters are forwarded unchanged to the workbench lookup.
        /// </summary>
        public void Init(params object[] paramers) {
            var item = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName, paramers);
            if (item != null) {
                SetData(item);
            }
        }

        #endregion

        private void SetData(object dataServerObj) {
            // Objects that are not a DataServer are ignored, and the view stays empty.
            var dataServer = dataServerObj as DataServer;
            if (dataServer != null) {
                // The loading indicator is shown before the worker starts and hidden in finally,
                // whether or not loading succeeds.
                AnimationConfig.Show();
                AnimationConfig.MsgContent = "正在加载中...";
                // Building the view model runs off the UI thread. The tree control and the
                // DataContext are created inside Dispatcher.Invoke because WPF elements belong to
                // the dispatcher thread.
                var thread = new Thread((() => {
                    try {
                        _dataLinkViewModel = new DataLinkViewModel(dataServer);
                        Dispatcher.Invoke((() => {
                            DataContext = _dataLinkViewModel;
                            _customTreeView = new CustomTreeView(_dataLinkViewModel.TreeViewModel,false,false) {
                                TreeViewSelectedItemChangeHandler = TreeViewChangeSelectedItem
                            };
                            // The old tree is removed first, so a repeated load replaces it rather
                            // than stacking a second tree.
                            tree.Children.Clear();
                            tree.Children.Add(_customTreeView);
                        }));
                    }
                    catch (Exception ex) {
                        // Load failures are shown to the user and logged; the view is left without
                        // a tree.
                        ScadaWorkbenchManager.ShowException(ex);
                        Logger.Error(ex.ToString());
                    }
                    finally {
                        Dispatcher.Invoke((() => { AnimationConfig.Hide(); }));
                    }
                }));
                thread.Start();
            }
        }

        #region 刷新显示内容

        private void TreeViewChangeSelectedItem(object obj) {
            try {
                if (obj == null) return;
                var viewModel = obj as DataLinkTreeViewModel;
                if (viewModel == null) return;
                // Deletion is disabled for WebApiLink nodes and re-enabled for every other node on
                // each selection change.
                if (viewModel.Model is WebApiLink) {
                    _dataLinkViewModel.CanDelete = false;
                }
                else {
                    _dataLinkViewModel.CanDelete = true;
                }
                //传入选中对象
                _dataLinkViewModel.SelectedTreeNodeViewModel = viewModel;
                //绑定视图
                grid.Children.Clear();
                // Each tree node supplies its own detail view, and it replaces whatever the grid
                // showed before.
                grid.Children.Add(viewModel.View);
            }
            catch (Exception ex) {
                // Errors during a selection change are only logged; the user sees no message.
                Logger.Exception(ex);
            }
        }
        #endregion
    }
}
