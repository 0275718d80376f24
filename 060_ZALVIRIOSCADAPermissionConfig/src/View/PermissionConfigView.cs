using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Permission;
using ZALVIRIO.SCADA.PermissionConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Project.Model;
using ZALVIRIO.SCADA.UICore.Workbench;
using CustomTreeView = ZALVIRIO.SCADA.UICommon.View.CustomTreeView;

namespace ZALVIRIO.SCADA.PermissionConfig.View
{
    /// <summary>
    /// 权限模块配置界面：左侧为权限节点与用户组树，右侧为所选节点的权限表或用户表
    /// </summary>
    public class PermissionConfigView : BaseMELLARIAUserControl, IView, IUIModule
    {
        internal const string ModuleName = "PermissionServer";

        private readonly Grid _tree = new Grid();
        private readonly Grid _grid = new Grid();
        private CustomDataGridView _dataGridView;

        public string Id { get; set; } = "ZALVIRIO.SCADA.PermissionConfig.View.PermissionConfigView,ZALVIRIO.SCADA.PermissionConfig.dll";

        public string DisplayName { get; set; }

        public PermissionManagerViewModel ViewModel { get; set; }

        public CustomTreeView CustomTreeView { get; set; }

        public event EventHandler NotifySave;

        public PermissionConfigView()
        {
            var root = new Grid();
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(250) });
            root.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(_grid, 1);
            root.Children.Add(_tree);
            root.Children.Add(_grid);
            Content = root;
        }

        public void Init(params object[] paramers)
        {
            var dataObj = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName, paramers);
            // The current project's module comes with its project record.
            if (dataObj is Tuple<object, ProjectRecord> current)
            {
                dataObj = current.Item1;
            }
            if (dataObj is PermissionServer permissionServer)
            {
                ViewModel = new PermissionManagerViewModel(permissionServer.PermissionManager);
                CustomTreeView = new CustomTreeView(ViewModel.CustomTreeViewModel, false, false);
                CustomTreeView.TreeViewSelectedItemChangeHandler += TreeViewChangeSelectedItem;
                _tree.Children.Add(CustomTreeView);
                DataContext = ViewModel;
                TreeViewChangeSelectedItem(ViewModel.PermissionTreeNodeViewModel);
            }
        }

        public void Close()
        {
        }

        /// <summary>
        /// 权限节点显示权限表，用户组节点显示该组的用户表
        /// </summary>
        private void TreeViewChangeSelectedItem(object obj)
        {
            var node = obj as TreeNodeViewModel;
            if (node?.DataCollection == null)
            {
                return;
            }
            if (_dataGridView != null)
            {
                _dataGridView.SaveButtonClick -= SaveClick;
            }
            _dataGridView = new CustomDataGridView(node.DataCollection as UICommon.ViewModel.CustomDataGridViewModel);
            if (node.IsPermissionsTreeNode)
            {
                _dataGridView.CreateCol<PermissionViewModel>();
            }
            else
            {
                _dataGridView.CreateCol<UserViewModel>();
            }
            _dataGridView.SaveButtonClick += SaveClick;
            _grid.Children.Clear();
            _grid.Children.Add(_dataGridView);
            _dataGridView.SetDataContext(node.DataCollection as UICommon.ViewModel.CustomDataGridViewModel);
        }

        /// <summary>
        /// Hands saving to the host when NotifySave has a subscriber; otherwise saves locally.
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

        public void Save()
        {
            if (ViewModel == null)
            {
                Logger.Info("ViewModel为null");
                return;
            }
            ViewModel.SaveModel();
        }

        /// <summary>
        /// 界面中当前的权限名（未保存的修改也在内）
        /// </summary>
        public IEnumerable<string> GetAllPermissionNames()
        {
            return GetPermissionRows().Select(p => p.Name).ToList();
        }

        /// <summary>
        /// 每个权限一项：Name、Description，与运行时的 PermissionCommand 相同
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetAllPermissions()
        {
            return GetPermissionRows().Select(p => new Dictionary<string, object> { { "Name", p.Name }, { "Description", p.Description } }).ToList();
        }

        private IEnumerable<PermissionViewModel> GetPermissionRows()
        {
            return ViewModel?.PermissionTreeNodeViewModel?.PermissionsViewModel?.ChildViewModels.OfType<PermissionViewModel>() ?? Enumerable.Empty<PermissionViewModel>();
        }
    }
}
