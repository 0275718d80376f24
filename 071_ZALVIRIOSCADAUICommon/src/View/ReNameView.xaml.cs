/*
 * Shows a dialog for renaming a tree node. The constructor fills the text box with the node's
 * current name. CreateWindowSetting wraps this control as a window's content, and the button or
 * the Enter key runs Rename. Rename rejects a name the new parent already contains, then assigns
 * the name and reads it back to decide whether the change took. The public fields IsSuccess,
 * IsSame and NewDeviceName let the caller read the outcome.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// ReNameView.xaml 的交互逻辑
    /// </summary>
    public partial class ReNameView : UserControl
    {
        private TreeNodeBaseViewModel _treeNode;
        private TreeNodeBaseViewModel _newParentTreeNode; //新的父节点   
        public bool IsSuccess;//是否改名成功
        public bool IsSame; // 添加此项是为了记录改名时候的各个状态
        public string NewDeviceName; //添加此项是为了判断改名时Name没有真正改变时的情况
        public ReNameView(TreeNodeBaseViewModel treeNode, TreeNodeBaseViewModel newParentTreeNode)
        {
            this._treeNode = treeNode;
            this._newParentTreeNode = newParentTreeNode;
            // InitializeComponent must run first, because it assigns the named deviceName element
            // that the lines below use.
            InitializeComponent();
            if (_treeNode != null)
            {
                deviceName.Text = _treeNode.Name;
                // Selecting the whole name before focusing means the user's typing replaces the
                // old name.
                deviceName.SelectAll();
                deviceName.Focus();
            }
        }
        public WindowManage.Interface.MellariaWindowSetting CreateWindowSetting(string title)
        {
            // Setting Content to this control is what lets Rename later find the hosting window
            // through Window.GetWindow.
            return new WindowManage.Interface.MellariaWindowSetting()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                ResizeMode = ResizeMode.NoResize,
                Title = title,
                Content = this
            };
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_treeNode != null)
            {
                Rename();
            }

        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyStates == Keyboard.GetKeyStates(Key.Enter))
            {
                Rename();
            }
        }

        private void Rename()
        {
            if (_treeNode != null)
            {
                // On a clash the old name is put back and the dialog stays open for another try.
                if (_newParentTreeNode.ContainsName(deviceName.Text))
                {
                    ScadaWindowManager.ShowMessage(string.Format("节点{0}下存在名称为{1}的节点！", _newParentTreeNode.Name, deviceName.Text), "提示");
                    deviceName.Text = _treeNode.Name;
                    deviceName.SelectAll();
                    deviceName.Focus();
                    return;
                }
                _treeNode.Name = deviceName.Text;

                // Reading Name back after assigning it is how a rejected value is detected, since
                // the setter may keep a different name.
                if (_treeNode.Name == deviceName.Text)
                {
                    IsSuccess = true;//这里是判断是否改名成功
                    Window.GetWindow(this).Close();
                }
                else
                {
                    ScadaWindowManager.ShowMessage("名称不合法或者该名字在原组已经存在！", "提示");
                    deviceName.Text = _treeNode.Name;
                    deviceName.SelectAll();
                    deviceName.Focus();
                    // IsSame marks a refused rename while the dialog stays open, and NewDeviceName
                    // holds the name that was restored.
                    NewDeviceName = deviceName.Text;
                    IsSame = true;
                }
            }
        }
    }
}
