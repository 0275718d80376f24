/*
 * Tree node for the permission editor in one of three roles: the manager root holding the other
 * nodes, the single permissions node whose data collection lists every Permission, or a user-group
 * node whose data collection lists that group's users. Loading a permissions or user-group node
 * registers its rows by name in the shared maps of PermissionManagerViewModel, so each such node
 * keeps a reference to it. SaveModel pushes the grid's edits into the models and writes the node
 * name into its UserGroup. Deleting a node first clears the permission text of every user below
 * it.
 */
using System;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Permission;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.Interfaces;

namespace ZALVIRIO.SCADA.PermissionConfig.ViewModel
{
    public class TreeNodeViewModel : TreeNodeBaseViewModel
	{
		#region Properties

        protected override bool IsModelMap { get; set; } = true;

		/// <summary>
		/// 是否为权限树节点
		/// </summary>
		public bool IsPermissionsTreeNode { get; set; }

		public PermissionManagerViewModel PermissionManagerViewModel { get; set; }

        /// <summary>
        /// 权限管理实体
        /// </summary>
        public PermissionManager PermissionManager { get; set; }
        /// <summary>
        /// 权限view model
        /// </summary>
        public PermissionsViewModel PermissionsViewModel { get; set; }
        /// <summary>
        /// 用户view model
        /// </summary>
        public UsersViewModel UsersViewModel { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Root-only constructor: it wraps the PermissionManager and loads nothing, so its children
        /// come from AddChild calls.
        /// </summary>
        public TreeNodeViewModel(PermissionManager permissionManager)
		{
            this.PermissionManager = permissionManager;
			this.Model = permissionManager;
            this.Name = "PermissionManager";
		}

        public TreeNodeViewModel(PermissionManagerViewModel permissionManagerViewModel, UserGroup userGroup,bool isPermissionsTreeNode)
		{
			this.IsPermissionsTreeNode = isPermissionsTreeNode;
			// The permissions node is fixed in place and takes the manager's Permissions as its
			// model; in that case the userGroup argument is ignored.
			if (isPermissionsTreeNode)
			{
				this.AllowAddSubNode = false;
				this.AllowAddSameLevelNode = false;
				this.AllowDelete = false;
				this.AllowReName = false;
				this.TreeItemIcon = @"pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Permission.svg";
                this.Model = permissionManagerViewModel.PermissionManager.Permissions;
            }
			else
			{
				this.Model = userGroup;
				this.TreeItemIcon = @"pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/UserGroup.svg";
			}
            this.PermissionManagerViewModel = permissionManagerViewModel;
            // LoadModel reads PermissionManagerViewModel, so it must be assigned before this call.
            this.LoadModel();
        }

        #endregion

        #region override functions
        public override void LoadModel()
		{
            if (IsPermissionsTreeNode)
			{
				this.Name = "Permission";
				this.PermissionsViewModel = new PermissionsViewModel(PermissionManagerViewModel.PermissionManager.Permissions);
				this.DataCollection = PermissionsViewModel;

				foreach (PermissionViewModel childViewModel in PermissionsViewModel.ChildViewModels)
				{
					// Registration is by name; a permission whose name is already in the map keeps
					// the earlier row.
					if (!PermissionManagerViewModel.GetPermissionMap().ContainsKey(childViewModel.Name))
					{
						PermissionManagerViewModel.AddPermissionMap(childViewModel.Name, childViewModel);
					}
				}
			}
			else
			{
                 // A null group leaves the node without a name or data collection.
                 UserGroup userGroup = this.Model as UserGroup;
                if (userGroup == null)
                {
                    Logger.Info("Model is Null");
                    return;
                }
                this.Name = userGroup.Name;
                this.UsersViewModel = new UsersViewModel(userGroup.Users);
                this.DataCollection = UsersViewModel;
                foreach (UserViewModel viewModel in this.UsersViewModel.ChildViewModels)
                {
                    if (!PermissionManagerViewModel.GetUserMap().ContainsKey(viewModel.Name))
                    {
                        PermissionManagerViewModel.AddUserMap(viewModel.Name, viewModel);
                    }
                }
			}
		}

        public override void SaveModel()
		{
            // 新创建的usergroup的名字是空我们需要加上
            UserGroup userGroup = this.Model as UserGroup;
            // The permissions node's model is not a UserGroup, so only its grid is saved.
            if (userGroup == null)
            {
                // 保存View层发生的改变
                this.DataCollection.SaveModel();

                return;
            }

            // 保存View层发生的改变
            this.DataCollection.SaveModel();

            // Writing the node's current name back gives new groups, created with no name, the
            // name entered in the tree.
            userGroup.Name = this.GetNodeName();
        }

        public override bool CheckDataIfExistSameGroupName(string inputNodeName)
        {
            // Returns true when the parent node's user grid already has an entry with this name; a
            // node without a parent, or whose parent has no user grid, finds no clash.
            UsersViewModel parentUsersViewModel = this.ParentNode?.DataCollection as UsersViewModel;
            if (parentUsersViewModel != null)
            {
                if (parentUsersViewModel.ChildViewModels?.Count > 0)
                {
                    bool existSameName = parentUsersViewModel.ContainsName(inputNodeName);
                    if (existSameName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override object DeleteCurrentNode(params object[] parameters)
        {
            try
            {
                // Users lose their permission text before the node is removed, covering the node
                // and all its descendants.
                this.RecursRemovePermission(this);
                base.DeleteCurrentNode(new object[] { });

                this.IsModify = true;
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }

        private void RecursRemovePermission(TreeNodeBaseViewModel treeNode)
        {
            RemovePermission(treeNode);
            if (treeNode.ChildViewModels.Count == 0)
            {
                return;
            }
            foreach (var node in treeNode.ChildViewModels)
            {
                RecursRemovePermission(node);
            }
        }

        private void RemovePermission(TreeNodeBaseViewModel treeNode)
        {
            if (treeNode == null)
            {
                return;
            }
            var usersViewModel = treeNode.DataCollection as UsersViewModel;
            if (usersViewModel != null)
            {
                foreach (UserViewModel sysViewModel in usersViewModel.ChildViewModels)
                {
                    // Only the user rows' Permission text is cleared here.
                    sysViewModel.Permission = string.Empty;
                }
            }
        }

        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
		{
			TreeNodeViewModel newNode = null;
			try
			{
				// New nodes get an empty UserGroup and share this node's
				// PermissionManagerViewModel, so their users join the same maps.
				newNode = new TreeNodeViewModel(PermissionManagerViewModel, new UserGroup(), false);
			}
			catch (Exception)
			{
				throw;
			}
			return newNode;
		}
		#endregion
	}
}
