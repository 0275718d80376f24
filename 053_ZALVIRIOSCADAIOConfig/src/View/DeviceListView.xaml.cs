/*
 * Workbench tab that shows IO devices as a tree beside a detail area. An IOLinkServer from the
 * workbench module data, fetched by a constructor or Init, goes to Set. Set builds a
 * DeviceListViewModel on a worker thread, then creates the tree, the device grid and the IO tag
 * list on the UI thread. Selecting a tree node swaps the detail area between the tag list for
 * device nodes and the device grid for other nodes. Save clicks from both child views go either to
 * NotifySave subscribers or straight to Save, and Close detaches those handlers.
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Helper;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Project.Model;
using ZALVIRIO.SCADA.UICore.View;
using ZALVIRIO.SCADA.UICore.View.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ZALVIRIO.SCADA.Resource;
using System.IO;
using ZALVIRIO.SCADA.UICore.Style;
using InstallationHelper = ZALVIRIO.SCADA.Helper.InstallationHelper;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// DeviceListView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceListView:BaseMELLARIAUserControl, IUIModule,IView
    {
        private IOLinkServer _iOLinkServer;
        private DeviceListViewModel ViewModel;
        private DAQManager _daqManager;
        public GridSplitter SplitterLine { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// This Id, with DisplayName and ModuleName, is the key for fetching this module's data
        /// from the workbench.
        /// </summary>
        public string Id { get; set; } = "ZALVIRIO.SCADA.IOConfig.View.DeviceListView,ZALVIRIO.SCADA.IOConfig.dll";
        public string ProjectPath { get; set; }
        /// <summary>
        /// Holds the loader thread started by Set so that a cancelled loading animation can abort
        /// it.
        /// </summary>
        private Thread _thread { get; set; }
        public UICommon.View.CustomTreeView CustomTreeView { get; set; }
        public DeviceDataGridView DeviceDataGridView { get; set; }
        /// <summary>
        /// Raised after each tree selection has swapped the detail area, carrying the selected
        /// node.
        /// </summary>
        public event AfterSelectItem FinishSelect;

        public delegate void AfterSelectItem(DeviceTreeNodeViewModel treeNode);
       
        public DeviceListView()
        {
            this.Name = "设备通讯";
            DisplayName = this.Name;
            this.InitializeComponent();
            // Module data is fetched only when IsSMOMEnvironment() is true. It must be a Tuple:
            // its first item goes to Set, and its ProjectRecord registers this instance with the
            // workbench as an existing view.
            if (ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                Tuple<object, ProjectRecord> obj1 = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName)
                    as Tuple<object, ProjectRecord>;
                if (obj1 != null)
                {
                    Set(obj1.Item1);
                    ScadaWorkbenchManager.AddExistedView(DisplayName, Id, this, null, obj1.Item2);
                }
            }
            // Detached again in Close.
            AnimationCancelled += DeviceListView_AnimationCancelled;
        }

        /// <summary>
        /// Cancelling the loading animation closes the parent ScadaWorkbench tab whose header
        /// matches this view's name. It also clears the view model's map data and aborts the loader
        /// thread. Exceptions thrown by the abort are caught and dropped.
        /// </summary>
        private void DeviceListView_AnimationCancelled(object sender, EventArgs e)
        {
            var list = WindowHelperExtension.FindParentObject<ScadaWorkbench>(this, null).Items;
            foreach (var c in list)
            {
                var i = c as UCTabItemWithClose;
                if (i.Header.ToString() == "设备通讯")
                {
                    i.Close(false);
                    ViewModel?.ClearMapViewModel();
                    break;
                }
            }

            try
            {
                _thread?.Abort();
            }
            catch (ThreadAbortException ex)
            {
            }
            catch (Exception ex)
                {

                }
        }


        /// <summary>
        /// Does nothing unless obj is an IOLinkServer. Otherwise it keeps the server and its
        /// DAQManager, shows the loading animation and builds the view on a background thread.
        /// </summary>
        void Set(object obj)
        {
            var ioLinkServer = obj as IOLinkServer;
            if (ioLinkServer != null)
            {
                _daqManager = ioLinkServer.DAQManager;
                _iOLinkServer = ioLinkServer;
            }
            else
            {
                return;
            }

            AnimationConfig.Show();
            AnimationConfig.MsgContent = "正在加载中...";

            _thread = new Thread(() =>
            {
                try
                {
                    // The view model is built off the UI thread. Every control creation and
                    // DataContext assignment is then marshalled through Dispatcher.Invoke, because
                    // WPF elements belong to their dispatcher thread.
                    ViewModel = new DeviceListViewModel(this._daqManager);

                    Dispatcher.Invoke(() =>
                    {
                        DataContext = ViewModel;
                        CustomTreeView = new UICommon.View.CustomTreeView(ViewModel.TreeViewModel, false, false);
                        CustomTreeView.TreeViewSelectedItemChangeHandler += TreeViewChangeSelectedItem;
                        tree.Children.Add(CustomTreeView);
                        DeviceDataGridView = new DeviceDataGridView();
                        DeviceDataGridView.SaveButtonEvent += SaveClick;
                        DeviceDataGridView.ChangeToIoTagListViewEvent += ChangeToIOTagListView;

                        // The shared flag is raised before the tag list is created and lowered
                        // again in Close.
                        ZALVIRIO.SCADA.UICore.View.ViewModel.TagDbConfigViewModel.IOTagViewOpened = true;
                        IOTagListView = new IOTagListView(ioLinkServer);
                        IOTagListView.SaveButtonClick += SaveClick;
                    });

                }
                catch (ThreadAbortException ex)
                {
                    // An abort from the cancel handler ends the thread quietly, while other errors
                    // are shown and logged.
                    return;
                }
                catch (Exception e)
                {
                    ScadaWorkbenchManager.ShowException(e);
                    Logger.Error(e.ToString());
                }
                finally
                {
                    // The finally block runs on success, on error and on abort, so the animation
                    // is hidden in each case.
                    Dispatcher.Invoke(() =>
                    {
                        AnimationConfig.Hide();
                    });
                }
            });
            _thread.Start();

        }


        public IOTagListView IOTagListView { get; set; }

        /// <summary>
        /// Unlike the parameterless constructor, this one passes projectPath to the module data
        /// lookup and hands any non-null result to Set directly. It neither registers with the
        /// workbench nor subscribes to AnimationCancelled.
        /// </summary>
        public DeviceListView(string projectPath)
        {
            this.Name = "设备通讯";
            DisplayName = this.Name;
            InitializeComponent();
            if (ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                object obj1 = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName, projectPath);
                if (obj1 != null)
                {
                    Set(obj1);
                }
            }

        }


        /// <summary>
        /// Forwards its parameters to the same module data lookup and loads the view through Set
        /// when data comes back.
        /// </summary>
        public void Init(params object[] paramers)
        {
            object obj1 = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName,ModuleName, paramers);
            if (obj1 != null)
            {
                Set(obj1);
            }
        }


        /// <summary>
        /// Static, so it is shared by all instances. It is written by LoadModule.
        /// </summary>
        public static string CurrentProjectPath;
        /// <summary>
        /// Names the module both in workbench data lookups and among the project's module entries.
        /// </summary>
        internal const string ModuleName = "IOLink";

        /// <summary>
        /// Records the project path on this instance and in CurrentProjectPath, then looks for the
        /// project's module named ModuleName and returns null if there is none. Otherwise it
        /// creates the module's RunType as an IRunner, loads it from its file and returns it.
        /// </summary>
        private IRunner LoadModule(string projectPath)
        {
            this.ProjectPath = projectPath;
            CurrentProjectPath = projectPath;
            var projDir = System.IO.Path.GetDirectoryName(projectPath);

            var moduleInfo = InstallationHelper.Installation.GetProjectModulesInfo(projectPath).FirstOrDefault(m => m.Name == ModuleName);
            if (moduleInfo == null)
                return null;

            // The module file sits in the project file's directory: a project at dir\a.proj whose
            // module FileName is io.dat resolves to dir\io.dat.
            var filePath = System.IO.Path.Combine(projDir, moduleInfo.FileName);

            if (moduleInfo != null)
            {
                IRunner modelInstance = CreateInstanceHelper.CreateInstance<IRunner>(moduleInfo.RunType);
                ((IPersistence) modelInstance).Load(filePath);
                return modelInstance;
            }
            return default(IRunner);

        }

        #region -- 实现接口--
        public event EventHandler NotifySave;
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Saves the view model first, then the IOLinkServer. Any exception is logged and shown
        /// instead of reaching the caller.
        /// </summary>
        public void Save()
        {
            try
            {
                ViewModel.SaveModel();

               
                _iOLinkServer.Save();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "保存出现异常！");
            }
        }

        /// <summary>
        /// Does the same two steps as Save but lets exceptions propagate to the caller.
        /// </summary>
        public void SaveSync()
        {
            ViewModel.SaveModel();
            _iOLinkServer.Save();
        }
       
        /// <summary>
        /// Disposes the view model and resets the shared tag view state in TagDbConfigViewModel. It
        /// then detaches the save, view-switch and cancel handlers. The null checks cover a Close
        /// that comes before Set has built the child views.
        /// </summary>
        public void Close()
        {
            ViewModel?.Dispose();
            ZALVIRIO.SCADA.UICore.View.ViewModel.TagDbConfigViewModel.IOTagViewOpened = false;
            ZALVIRIO.SCADA.UICore.View.ViewModel.TagDbConfigViewModel.Disposed();
            if (DeviceDataGridView?.SaveButtonEvent != null)
            {
                DeviceDataGridView.SaveButtonEvent -= SaveClick;
            }
            if (IOTagListView != null)
            {
                IOTagListView.SaveButtonClick -= SaveClick;
            }

            if (DeviceDataGridView != null)
            {
                DeviceDataGridView.ChangeToIoTagListViewEvent -= ChangeToIOTagListView;
            }

            AnimationCancelled -= DeviceListView_AnimationCancelled;
        }
        #endregion

        /// <summary>
        /// A device node's DataCollection must be an IOTagListViewModel, and any other node's must
        /// be a DeviceDataGridViewModel, because the casts below depend on it.
        /// </summary>
        private void TreeViewChangeSelectedItem(object obj)
        {
            if (obj == null)
            {
                return;
            }

            var treeNodeViewModel = (DeviceTreeNodeViewModel)obj;
            if (treeNodeViewModel.IsDevice)
            {
                grid.Children.Clear();
                grid.Children.Add(this.IOTagListView);
                IOTagListViewModel viewModel = (IOTagListViewModel)treeNodeViewModel.DataCollection;
                this.IOTagListView.SetDataContext(viewModel);
                // The button is removed and re-added only when ShowDatabaseCol() is true, so each
                // selection rebuilds it from the current setting.
                this.IOTagListView.DataGridView.RemoveToolbarButton("数据库配置");
                if (ZALVIRIO.SCADA.UICore.View.ViewModel.DatabaseConfigViewModel.ShowDatabaseCol())
                {
                    this.IOTagListView.DataGridView.AddToolbarButton(new UICommand(new DelegateCommand(DataGridView_DatabaseConfigEvent), null, null, "数据库配置")
                    {
                        IconType = IconType.Database_32
                    });

                }
                // ItemsSource is assigned after SetDataContext has supplied the new view model
                // whose children it lists.
                this.IOTagListView.DataGridView.DataGrid.ItemsSource = this.IOTagListView.DataGridView.ViewModel.ChildViewModels;
            }
            else
            {
                grid.Children.Clear();
                grid.Children.Add(this.DeviceDataGridView);
                DeviceDataGridViewModel viewModel = (DeviceDataGridViewModel)treeNodeViewModel.DataCollection;
                this.DeviceDataGridView.SetDataContext(viewModel, treeNodeViewModel);
                this.DeviceDataGridView.DataGrid.ItemsSource = this.DeviceDataGridView.ViewModel.ChildViewModels;
                // Called directly with null sender and args, so that handler must not rely on
                // either.
                this.DeviceDataGridView.UserControl_Loaded(null, null);
            }

            FinishSelect?.Invoke(treeNodeViewModel);
        }


        /// <summary>
        /// 打开数据库配置窗体
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object DataGridView_DatabaseConfigEvent(object[] paremeters)
        {
            // The database config view model is created once and kept on TagDbConfigViewModel, so
            // later openings reuse it.
            if (TagDbConfigViewModel.DatabaseConfigViewModel == null)
            {
                TagDbConfigViewModel.DatabaseConfigViewModel = new DatabaseConfigViewModel(TagDbConfigViewModel.DatabaseConfig, "Tag");
            }
            var databaseConfigView = new DatabaseConfigView(TagDbConfigViewModel.DatabaseConfigViewModel, false);

            // Only when the window returns true are both child views' edits pushed to their parent
            // and the list marked as modified.
            if (ScadaWindowManager.ShowWindow(databaseConfigView.CreateWindowSetting()) == true)
            {
                databaseConfigView.DatabaseConnectConfigView.ViewModel?.SaveParentViewModel();
                databaseConfigView.DatabaseStrategyView.ViewModel?.SaveParentViewModel();
                ViewModel.IsModify = true;
            }
            return null;
        }

        /// <summary>
        /// With no NotifySave subscriber the view saves itself; otherwise the subscriber decides
        /// how saving happens.
        /// </summary>
        private void SaveClick(object sender, EventArgs e)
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
        /// Jumps from the selected device row to its tree node, and does nothing if no device row
        /// is selected. The full name is the grid node's path plus the device name, joined by a
        /// dot: for a path P and a device D the result is P.D. That node is then looked up in the
        /// tree and selected.
        /// </summary>
        private void ChangeToIOTagListView(object sender, EventArgs e)
        {
            DeviceDataGridViewModel deviceDataGridViewModel = sender as DeviceDataGridViewModel;
            DeviceTreeNodeViewModel deviceTreeNodeViewModel = deviceDataGridViewModel.Parent as DeviceTreeNodeViewModel;
            DeviceViewModel deviceViewModel = deviceDataGridViewModel.SelectedRow as DeviceViewModel;
            if (deviceViewModel != null)
            {
                string fullName = string.Format("{0}.{1}", deviceTreeNodeViewModel.GetFullPathNameToRoot(), deviceViewModel.Name);
                var treeNode = (DeviceTreeNodeViewModel)TreeNodeBaseViewModel.GetTreeNodeWithFullPathNameToRoot(ViewModel.TreeViewModel.ChildViewModels, fullName);
                this.ViewModel.TreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(treeNode, true);
            }
        }


    }
}
