/*
 * Shows a tree and a data grid side by side, and selecting a tree node loads that node's grid view
 * model into the one shared grid. Init must run after construction: it builds both child views,
 * creates grid columns from the row type and hooks the selection, save and mouse-down handlers.
 * Each node's grid view model is created by reflection the first time the node is selected, then
 * kept on the node. A mouse press anywhere commits pending grid edits and ends text editing on the
 * selected tree node.
 */
using System;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows.Input;
using System.Windows;
using ZALVIRIO.SCADA.UICommon.Interfaces;

namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// Interaction logic for CustomTreeDataGridView.xaml
    /// </summary>
    public partial class CustomTreeDataGridView : BaseView
    {
        #region 属性

        public TreeNodeBaseViewModel TreeViewModel { get; set; }

        /// <summary>
        ///  自定义树控件;
        /// </summary>
        public CustomTreeView CustomTreeView { get; set; }

        /// <summary>
        ///  自定义表格控件;
        /// </summary>
        public CustomDataGridView CustomDataGridView { get; set; }

        public GridSplitter SplitterLine { get; set; }

        #endregion

        #region 事件

        public delegate void AfterSelectItem(TreeNodeBaseViewModel treeNodeBaseViewModel);

        /// <summary>
        /// Raised only after the selected node's grid model has been set and loaded into the grid.
        /// </summary>
        public event AfterSelectItem FinishSelect;

        #endregion

        /// <summary>
        /// TreeGrid，DataGrid所在Page的ViewModel类型
        /// </summary>
        public Type DataGridPageViewModelType { get; set; }

        /// <summary>
        /// TreeGrid，DataGrid所在Page构造函数的参数
        /// </summary>
        public object[] DataGridPageViewModelConstructorParameters { get; set; }

        /// <summary>
        /// Public delegate field called by SaveClick; while it is null, save clicks in the grid do
        /// nothing.
        /// </summary>
        public CustomDataGridView.ButtonClick SaveTreeDataGridButtonClick;

        /// <summary>
        /// Only stores the tree model; the child views stay null until Init runs.
        /// </summary>
        public CustomTreeDataGridView(TreeNodeBaseViewModel treeViewModel)
        {
            this.TreeViewModel = treeViewModel;
            InitializeComponent();
        }

        public void Init<TDataGridPageViewModel, TDataGridRow>(object[] dataGridPageConstructorParameters = null, bool isHiddenToolPanel = false, bool isDrop = false)
        {
            this.DataGridPageViewModelType = typeof(TDataGridPageViewModel);
            this.DataGridPageViewModelConstructorParameters = dataGridPageConstructorParameters;

            CustomTreeView = new CustomTreeView(this.TreeViewModel, isHiddenToolPanel, isDrop);
            CustomTreeView.TreeViewSelectedItemChangeHandler = TreeViewChangeSelectedItem;
            this.TreeGrid.Children.Add(CustomTreeView);

            // The initial grid context is the first child node's DataCollection, cast with as, so
            // it is null if that object is not a CustomDataGridViewModel.
            CustomDataGridView = new CustomDataGridView(this.TreeViewModel.ChildViewModels[0].DataCollection as CustomDataGridViewModel);
            CustomDataGridView.SaveButtonClick += SaveClick;
            CustomDataGridView.CreateCol<TDataGridRow>();
            this.DataGridGrid.Children.Add(CustomDataGridView);
            this.AddHandler(Mouse.MouseDownEvent, new RoutedEventHandler(LostModifyClicked));
        }

        /// <summary>
        /// 当鼠标单击时修改状态;
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LostModifyClicked(object sender, RoutedEventArgs e)
        {
            if (this.CustomDataGridView.DataGrid != null)
            {
                this.CustomDataGridView.DataGrid.CommitEdit();
            }

            // Hiding the text box and showing the text block ends any rename on the selected node
            // when the user clicks elsewhere.
            ITreeViewModel treeViewModel = this.CustomTreeView.CustomTreeViewModel.SelectedTreeNode;
            if (treeViewModel != null)
            {
                //切换成修改状态;
                treeViewModel.TreeViewItemTextBlockVisibility = Visibility.Visible;
                treeViewModel.TreeViewItemTextBoxVisibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// 树形控件切换选择的节点;
        /// </summary>
        /// <param name="obj"></param>
        private void TreeViewChangeSelectedItem(object obj)
        {
            if (obj == null)
            {
                return;
            }
            TreeNodeBaseViewModel selectedTreeNodeViewModel = (TreeNodeBaseViewModel)obj;
            // The reflection call below uses the stored type's full name (case-insensitive) and
            // constructor arguments, and runs only when the node has no model yet, so a node
            // selected twice keeps its first model and grid state.
            if(selectedTreeNodeViewModel.DataCollection == null)
            {
                selectedTreeNodeViewModel.DataCollection = (BaseViewModel)DataGridPageViewModelType.Assembly.CreateInstance(DataGridPageViewModelType.ToString(), true, System.Reflection.BindingFlags.Default, null, DataGridPageViewModelConstructorParameters, null, null);
            }
            this.CustomDataGridView.SetDataContext((CustomDataGridViewModel)selectedTreeNodeViewModel.DataCollection);
            // The grid's Loaded handler is called by hand with null arguments to refresh it for
            // the new context.
            this.CustomDataGridView.UserControl_Loaded(null, null);
            if (FinishSelect != null)
                FinishSelect(selectedTreeNodeViewModel);
        }

        /// <summary>
        /// Passes the grid's save click, with its sender and arguments, to
        /// SaveTreeDataGridButtonClick.
        /// </summary>
        private void SaveClick(object sender, RoutedEventArgs e)
        {
            if (SaveTreeDataGridButtonClick != null)
                SaveTreeDataGridButtonClick(sender, e);
        }
    }
}
