/*
 * Code-behind for a dialog that moves a tree node. It uses the tree's view model as DataContext,
 * lets the user pick a target node, and asks the view model to move the original node under that
 * target. The constructor first selects the original node's parent. CreateWindowSetting wraps this
 * control in window settings so it can be shown in a window. The selection handler keeps only
 * nodes whose AllowMoveToThisNode is true. The confirm button and the Enter key both call
 * MoveNode, which closes the host window only when the move succeeds.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.UICommon.View
{
    public partial class MoveTreeView : UserControl
    {
        private TreeNodeBaseViewModel CustomTreeViewModel;

        /// <summary>
        /// TreeView选中的项
        /// </summary>
        private TreeNodeBaseViewModel _treeViewSelectedItem;
        /// <summary>
        /// 原始节点
        /// </summary>
        private TreeNodeBaseViewModel _oldTreeNode;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="customTreeViewModel">树的ViewModel</param>
        /// <param name="oldTreeNode">原始节点</param>
        public MoveTreeView(TreeNodeBaseViewModel customTreeViewModel, TreeNodeBaseViewModel oldTreeNode)
        {
            InitializeComponent();
            this.CustomTreeViewModel = customTreeViewModel;
            _oldTreeNode = oldTreeNode;
            // oldTreeNode must not be null, because its ParentNode is read in the next step.
            this.DataContext = CustomTreeViewModel;
            //需要先将树的选中项置为该节点的父节点
            CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(_oldTreeNode.ParentNode, false);
        }

        /// <summary>
        /// 获取SmdcWindowSetting
        /// </summary>
        /// <param name="title">窗口名称</param>
        /// <returns>MellariaWindowSetting</returns>
        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            // Content is this control, so Window.GetWindow(this) in the close paths finds the
            // window built from these settings.
            return new MellariaWindowSetting()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                Title = title,
                Content = this
            };
        }

        /// <summary>
        /// 树绑定的选中项
        /// </summary>
        private void MoveTrees_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            _treeViewSelectedItem = MoveTrees.SelectedItem as TreeNodeBaseViewModel;
            //判断能否被移动
            //当右键选中目标节点并出现弹出框时，由于右键只是弹出菜单而没有改变当前选中项，
            //因此会导致判断错误，移动到错误的节点
            //当然在右键的时候就改变选中节点也不行，因为明明只是右键操作，却改变了选中状态
            if (_treeViewSelectedItem != null && !_treeViewSelectedItem.AllowMoveToThisNode)
            {
                _treeViewSelectedItem = null;
            }
        }

        /// <summary>
        /// 确定按钮单击事件
        /// </summary>
        private void btn_yes_Click(object sender, RoutedEventArgs e)
        {
            MoveNode();
        }


        /// <summary>
        /// 取消按钮单击事件
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            window.Close();
        }


        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //按下回车键，等同于单击确定按钮
            if (e.KeyStates == System.Windows.Input.Keyboard.GetKeyStates(System.Windows.Input.Key.Enter))
            {
                MoveNode();
            }
        }


        /// <summary>
        /// 移动Node的操作
        /// </summary>
        private void MoveNode()
        {
            // Null here means either nothing was chosen or the chosen node disallows moves; in
            // both cases the prompt is shown and the dialog stays open.
            if (_treeViewSelectedItem != null)
            {
                //调转换UI树的方法
                if (!CustomTreeViewModel.MoveTreeNode(_oldTreeNode, _treeViewSelectedItem))
                {
                    return;
                }
                else
                {
                    //将树的当前选中项设置为移动后的节点
                    CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(_oldTreeNode, true);
                    Window window = Window.GetWindow(this);
                    window.Close();
                    return;
                }
            }
            else
            {
                ScadaWindowManager.ShowMessage("请选择组", "提示");
            }
        }

    }
}
