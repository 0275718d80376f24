/*
 * Hosts a recipe configuration screen with a tree of recipe groups and recipes and a detail area
 * in the `grid` panel that shows either a group's recipe list or one recipe's editor. The
 * constructors or `Init` fetch a module data object from the workbench. `Set` accepts it only if
 * it is a `RecipeServer`, builds the view model on a background thread, then on the UI thread sets
 * the data context and inserts the tree. Tree selection and double-clicks on the list swap the
 * detail content. Save clicks from the child views all arrive at `SaveClick`, which either raises
 * `NotifySave` or saves locally. `Close` unhooks and disposes the child views.
 */
using Microsoft.Win32;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Recipe;
using ZALVIRIO.SCADA.RecipeConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Project.Model;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CustomTreeView = ZALVIRIO.SCADA.UICommon.View.CustomTreeView;
using InstallationHelper = ZALVIRIO.SCADA.Helper.InstallationHelper;

namespace ZALVIRIO.SCADA.RecipeConfig.View
{
    /// <summary>
    /// RecipeTreeDataGridView.xaml 的交互逻辑
    /// </summary>
    public partial class RecipeTreeDataGridView : BaseMELLARIAUserControl, IUIModule, IDisposable, IView
    {
        /// <summary>
        /// Key used both to request the module data object from the workbench and to find this
        /// module's entry among the project's modules in `LoadModule`.
        /// </summary>
        internal const string ModuleName = "RecipeServer";
        /// <summary>
        /// Static, so the value is shared by every instance; only `LoadModule` writes it.
        /// </summary>
        public static string CurrentProjectPath;
        public string Id { get; set; } = "ZALVIRIO.SCADA.RecipeConfig.View.RecipeTreeDataGridView,ZALVIRIO.SCADA.RecipeConfig.dll";
        public string DisplayName { get; set; }
        public string ProjectPath { get; set; }
        /// <summary>
        /// Assigned only by `Set`; `Save` persists through it after the view model.
        /// </summary>
        private RecipeServer _recipeServer { get; set; }
        /// <summary>
        /// Built on a worker thread in `Set`, so it stays null until loading finishes.
        /// </summary>
        private RecipeTreeDataGridViewModel ViewModel { get; set; }
        /// <summary>
        /// Created in `Set` and cleared by `Close`; `LostModifyClicked` reads it through
        /// null-conditionals, so it tolerates both states.
        /// </summary>
        private CustomTreeView _customTreeView { get; set; }
        /// <summary>
        /// Recreated on every group selection; the previous instance is unhooked and disposed
        /// first.
        /// </summary>
        private CustomDataGridView _recipeDataGridView { get; set; }
        /// <summary>
        /// Created lazily once and reused for every recipe, so its save handler is attached only
        /// once.
        /// </summary>
        private RecipeView _recipeView { get; set; }
        /// <summary>
        /// 配方管理界面构造函数
        /// </summary>
        public RecipeTreeDataGridView()
        {
            this.Name = "配方";
            DisplayName = this.Name;
            this.InitializeComponent();
            #region RingMasterSMOM控制部分
            // Outside this environment the parameterless constructor loads nothing, and data
            // arrives only through `Init`.
            if (ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                // The `as` cast yields null for any result that is not a tuple of data object and
                // project record, and then the view stays empty.
                var result = ScadaWorkbenchExtension.GetModuleDataObject(this.Id, DisplayName, ModuleName) as Tuple<object, ProjectRecord>;
                if (result != null)
                {
                    this.Set(result.Item1);
                    // Registers this already-built instance with the workbench under its project
                    // record.
                    ScadaWorkbenchManager.AddExistedView(DisplayName, this.Id, this, null, result.Item2);
                }
            }
            #endregion
        }
        public RecipeTreeDataGridView(string projectPath)
        {
            this.Name = "配方";
            DisplayName = this.Name;
            this.InitializeComponent();
            #region RingMasterSMOM控制部分
            if (ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                // Unlike the parameterless constructor, this one passes the result straight to
                // `Set` and does not register the view with the workbench.
                var result = ScadaWorkbenchExtension.GetModuleDataObject(this.Id, DisplayName, ModuleName, projectPath) as object;
                if (result != null)
                {
                    this.Set(result);
                }
            }
            #endregion
        }

        private void Set(object obj)
        {
            // Any object other than a `RecipeServer` returns here, before the loading overlay is
            // shown.
            if (obj is RecipeServer recipeSrever)
            {
                this._recipeServer = (RecipeServer)recipeSrever;
            }
            else
            {
                return;
            }
            AnimationConfig.Show();
            AnimationConfig.MsgContent = "正在加载中...";
            // View model construction runs off the UI thread. Every control access below is
            // marshalled back through `Dispatcher.Invoke`.
            new Thread(() =>
            {
                try
                {

                    this.ViewModel = new RecipeTreeDataGridViewModel(_recipeServer);
                    this.Dispatcher.Invoke(() =>
                    {
                        this.DataContext = this.ViewModel;

                        #region 树
                        // The first child view model is taken as the tree root group. An empty
                        // `ChildViewModels` throws here, and the catch reports it.
                        this._customTreeView = new CustomTreeView((this.ViewModel.ChildViewModels[0] as TreeNodeRecipeGroupViewModel), false, true);
                        this._customTreeView.TreeViewSelectedItemChangeHandler += TreeViewChangeSelectedItem;
                        this.tree.Children.Add(this._customTreeView);
                        // Any mouse-down inside this control takes the selected tree node out of
                        // inline edit mode.
                        this.AddHandler(Mouse.MouseDownEvent, new RoutedEventHandler(LostModifyClicked));
                        #endregion
                    });
                }
                catch (Exception error)
                {
                    ScadaWorkbenchManager.ShowException(error, null);
                    ZALVIRIO.SCADA.Common.Log.Logger.Error(error.ToString());
                }
                finally
                {
                    // Runs in `finally`, so the overlay is hidden whether loading succeeded or
                    // threw.
                    this.Dispatcher.Invoke(() =>
                    {
                        AnimationConfig.Hide();
                    });
                }
            }).Start();
        }

        private void LostModifyClicked(object sender, RoutedEventArgs e)
        {
            ITreeViewModel selectedItem = _customTreeView?.CustomTreeViewModel?.SelectedTreeNode;
            if (selectedItem != null)
            {
                // Shows the text block and hides the text box, which ends an in-place rename.
                selectedItem.TreeViewItemTextBlockVisibility = Visibility.Visible;
                selectedItem.TreeViewItemTextBoxVisibility = Visibility.Hidden;
            }
        }

        public void Init(object[] paramers)
        {
            // The parameters are passed through unchanged, and `Set` ignores any result that is
            // not a `RecipeServer`.
            var result = ScadaWorkbenchExtension.GetModuleDataObject(this.Id, DisplayName, ModuleName, paramers);
            if (result != null)
            {
                this.Set(result);
            }
        }

        /// <summary>
        /// Finds the project module entry named `ModuleName` and resolves its file next to the
        /// project file. It then creates the runner from `RunType` and loads it from that file. It
        /// returns null when no entry matches. Example: project `C:\p\a.prj` with module file
        /// `r.dat` loads `C:\p\r.dat`.
        /// </summary>
        private IRunner LoadModule(string projectPath)
        {
            ProjectPath = projectPath;
            CurrentProjectPath = projectPath;
            var projectDir = System.IO.Path.GetDirectoryName(projectPath);
            var moduleInfo = InstallationHelper.Installation.GetProjectModulesInfo(projectPath).FirstOrDefault(m => m.Name == ModuleName);
            if (moduleInfo == null)
            {
                return null;
            }
            var dataPath = System.IO.Path.Combine(projectDir, moduleInfo.FileName);
            if (moduleInfo != null)
            {
                var module = CreateInstanceHelper.CreateInstance<IRunner>(moduleInfo.RunType);
                ((IPersistence)module).Load(dataPath);
                return module;
            }
            return null;
        }

        /// <summary>
        /// When something subscribes, save requests from child views go to the subscriber instead
        /// of `Save`.
        /// </summary>
        public event EventHandler NotifySave;
        public void Dispose()
        {
            Close();
        }

        public void Save()
        {
            try
            {
                // The view model is saved before the server. An exception from either is logged
                // and shown, not rethrown.
                this.ViewModel.SaveModel();
                _recipeServer.Save();
            }
            catch (Exception ex)
            {
                ZALVIRIO.SCADA.Common.Log.Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "保存出现异常！");
            }
        }

        public void Close()
        {
            // Unhooks `SaveClick` and the double-click handler before disposing, so disposed child
            // views cannot call back into this control.
            this._customTreeView = null;
            if (_recipeDataGridView != null)
            {
                _recipeDataGridView.SaveButtonClick -= SaveClick;
                _recipeDataGridView.DatagridMouseDoubleClick -= _recipeDataGridView_DatagridMouseDoubleClick;
                this._recipeDataGridView.Dispose();
            }
            if (_recipeView != null)
            {
                _recipeView.SaveButtonClick -= SaveClick;
                this._recipeView.Dispose();
            }
        }

        /// <summary>
        /// A group node shows a fresh recipe list for that group, and a recipe node opens the
        /// recipe editor. Null selections are ignored.
        /// </summary>
        private void TreeViewChangeSelectedItem(object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is TreeNodeRecipeGroupViewModel treeNodeRecipeGroupViewModel)
            {
                if (_recipeDataGridView != null)
                {
                    _recipeDataGridView.SaveButtonClick -= SaveClick;
                    _recipeDataGridView.DatagridMouseDoubleClick -= _recipeDataGridView_DatagridMouseDoubleClick;
                    this._recipeDataGridView.Dispose();
                }
                var recipesViewModel = treeNodeRecipeGroupViewModel.DataCollection as RecipesViewModel;
                _recipeDataGridView = new CustomDataGridView(recipesViewModel);
                // Builds the grid's columns from `RecipeViewModel`.
                _recipeDataGridView.CreateCol<RecipeViewModel>();
                _recipeDataGridView.SaveButtonClick += SaveClick;
                _recipeDataGridView.DatagridMouseDoubleClick += _recipeDataGridView_DatagridMouseDoubleClick;
                // Clearing first keeps exactly one detail view in the panel.
                this.grid.Children.Clear();
                this.grid.Children.Add(_recipeDataGridView);
            }
            else if (obj is TreeNodeRecipeViewModel treeNodeRecipeViewModel)
            {
                // Finds the recipe's view model by name in the parent group's collection, and the
                // first match wins. With no match it stays null and `ChangeToRecipeView` leaves
                // the display unchanged.
                var recipesViewModel = treeNodeRecipeViewModel.ParentNode.DataCollection as RecipesViewModel;
                RecipeViewModel recipeViewModel = null;
                foreach (var item in recipesViewModel.ChildViewModels)
                {
                    if (item.Name == treeNodeRecipeViewModel.Name)
                    {
                        recipeViewModel = item as RecipeViewModel;
                        break;
                    }
                }
                this.ChangeToRecipeView(recipeViewModel);
            }
        }

        private void _recipeDataGridView_DatagridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reads the list's own data context rather than the tree, so the double-clicked row
            // comes from the grid's `SelectedRow`. A missing collection or selection does nothing.
            var recipesViewModel = (this._recipeDataGridView as FrameworkElement).DataContext as RecipesViewModel;
            if (recipesViewModel != null)
            {
                var recipeViewModel = recipesViewModel.SelectedRow as RecipeViewModel;
                this.ChangeToRecipeView(recipeViewModel);
            }
        }

        private void ChangeToRecipeView(RecipeViewModel recipeViewModel)
        {
            if (recipeViewModel == null)
            {
                return;
            }
            // Creating and subscribing only once prevents duplicate save handlers across repeated
            // recipe selections.
            if (_recipeView == null)
            {
                _recipeView = new RecipeView();
                _recipeView.SaveButtonClick += SaveClick;
            }
            _recipeView.SetDataContext(recipeViewModel);
            this.grid.Children.Clear();
            this.grid.Children.Add(_recipeView);
        }

        /// <summary>
        /// Raises `NotifySave` when it has subscribers; otherwise saves directly.
        /// </summary>
        private void SaveClick(object sender, EventArgs e)
        {
            if (NotifySave != null)
            {
                this.NotifySave?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Save();
            }
        }
    }
}
