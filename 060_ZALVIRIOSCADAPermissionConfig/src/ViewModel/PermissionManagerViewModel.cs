/*
 * Builds and saves the permission editor's tree for a PermissionManager. LoadModel puts a root
 * node under CustomTreeViewModel with two children: a permissions node at index 0 and a user-group
 * node at index 1. RecursionCreateTree builds the user-group node's subtree from RootUserGroup. As
 * tree nodes load, they register their user and permission rows by name in UsersMap and
 * PermissionsMap, and the rows later read these maps through GetUserMap and GetPermissionMap to
 * keep grants in step. SaveModel writes the user-group subtree back into the model through
 * RecursionSaveTree, saves the permissions node, then asks the owning PermissionServer, if there
 * is one, to persist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Permission;
using ZALVIRIO.SCADA.PermissionConfig.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.Common.Collection;

namespace ZALVIRIO.SCADA.PermissionConfig.ViewModel
{
	public class PermissionManagerViewModel : BaseCollectionViewModel<BaseViewModel>
	{
		#region Properties
		public PermissionManager PermissionManager { get; set; }

        protected override bool IsModelMap { get; set; } = true;
		/// <summary>
		/// 自定义treeview的viewmodel
		/// </summary>
        public TreeNodeViewModel CustomTreeViewModel { get; set; }

        public TreeNodeViewModel PermissionTreeNodeViewModel { get; set; }

        /// <summary>
        /// Shared registry of user rows keyed by user name, filled by TreeNodeViewModel.LoadModel
        /// across every user-group node; the first row registered under a name wins and later ones
        /// with the same name are ignored.
        /// </summary>
        private Dictionary<string, UserViewModel> UsersMap { get; set; } = new Dictionary<string, UserViewModel>();
        /// <summary>
        /// Shared registry of permission rows keyed by permission name;
        /// PermissionViewModel.CheckNameValid rejects any name already present here.
        /// </summary>
        private Dictionary<string, PermissionViewModel> PermissionsMap { get; set; } = new Dictionary<string, PermissionViewModel>();

        #endregion

        #region constructors
        public PermissionManagerViewModel(PermissionManager permissionManager)
		{
            this.PermissionManager = permissionManager;
            this.LoadModel();
        }
        #endregion

        #region override functions
        public override void LoadModel()
        {
            // Without a root group no tree is built and CustomTreeViewModel stays unset.
            if (this.PermissionManager.RootUserGroup == null)
            {
                Logger.Warn("RootUserGroup is Null");
                return;
            }
            this.CustomTreeViewModel = new TreeNodeViewModel(this.PermissionManager);

            // The root group node is fixed: it can't be renamed, deleted or given siblings, and it
            // shows a fixed caption instead of the group's name.
            TreeNodeViewModel userRootNodeViewModel = new TreeNodeViewModel(this, this.PermissionManager.RootUserGroup, false);
            userRootNodeViewModel.AllowAddSameLevelNode = false;
            userRootNodeViewModel.AllowReName = false;
            userRootNodeViewModel.AllowDelete = false;
            userRootNodeViewModel.EnableDisplayName = true;
            userRootNodeViewModel.DisplayName = "用户";
            this.RecursionCreateTree(userRootNodeViewModel, this.PermissionManager.RootUserGroup.UserGroups);

            // The permissions node gets no UserGroup; its constructor takes its model from
            // PermissionManager.Permissions instead.
            this.PermissionTreeNodeViewModel = new TreeNodeViewModel(this, null, true);
            this.PermissionTreeNodeViewModel.EnableDisplayName = true;
            this.PermissionTreeNodeViewModel.DisplayName = "权限";
            // The add order fixes the indexes SaveModel relies on: permissions at 0, user groups
            // at 1.
            this.CustomTreeViewModel.AddChild(this.PermissionTreeNodeViewModel);
            this.CustomTreeViewModel.AddChild(userRootNodeViewModel);
            this.CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(this.PermissionTreeNodeViewModel, true);

            this.AddChild(this.CustomTreeViewModel);

            // Loading is not an edit, so the flag is cleared once the tree is built.
            this.IsModify = false;
        }

        public override void SaveModel()
        {
            // Index 1 is the user-group root; its own SaveModel saves its users and name before
            // its child groups are rebuilt below.
            this.CustomTreeViewModel.ChildViewModels[1].SaveModel();
            this.PermissionManager.RootUserGroup = this.CustomTreeViewModel.ChildViewModels[1].Model as UserGroup;
            this.RecursionSaveTree(this.PermissionManager.RootUserGroup, this.CustomTreeViewModel.ChildViewModels[1].ChildViewModels);
            // Index 0 is the permissions node, whose SaveModel saves the permission rows'
            // collection.
            this.CustomTreeViewModel.ChildViewModels[0].SaveModel();

            (this.PermissionManager.Parent as PermissionServer)?.Save();

            this.IsModify = false;
        }
        #endregion

        #region private functions

        /// <summary>
        /// Depth-first copy of the group hierarchy into tree nodes; each new node's constructor
        /// loads its users and registers them in UsersMap. E.g. a root with groups A (containing
        /// A1) and B yields node A, then A1 under A, then B.
        /// </summary>
        private void RecursionCreateTree(TreeNodeViewModel parentTreeNode, ObjectCollection<UserGroup, UserGroup> childGroups)
        {
            if (parentTreeNode == null)
            {
                return;
            }

            if (childGroups == null || childGroups.Count <= 0)
            {
                return;
            }

            foreach (UserGroup childGroup in childGroups)
            {
                TreeNodeViewModel childTreeNode = new TreeNodeViewModel(this, childGroup, false);
                parentTreeNode.AddChild(childTreeNode);
                if (childGroup.UserGroups?.Count > 0)
                {
                    this.RecursionCreateTree(childTreeNode, childGroup.UserGroups);
                }
            }
        }

        /// <summary>
        /// Rebuilds userGroup.UserGroups from the tree. The list is cleared, then each child node's
        /// model is saved and re-added in tree order, so groups whose nodes were deleted drop out
        /// and new nodes' groups are added.
        /// </summary>
        private void RecursionSaveTree(UserGroup userGroup, ObservableCollection<TreeNodeBaseViewModel> childTreeNodes)
        {
            if (userGroup == null)
            {
                return;
            }

            if (childTreeNodes == null || childTreeNodes.Count <= 0)
            {
                userGroup.UserGroups.Clear();
                return;
            }

            userGroup.UserGroups.Clear();
            foreach (var childNode in childTreeNodes)
            {
                // 保存当前节点的属性
                childNode.SaveModel();
                // 保存近Model中
                var model = childNode.Model as UserGroup;
                userGroup.UserGroups.Add(model);

                // Recursing also when the tree node has no children but the model still has groups
                // lets the empty-children branch clear those stale groups.
                if (childNode.ChildViewModels?.Count > 0 || model?.UserGroups?.Count > 0)
                {
                    this.RecursionSaveTree(model, childNode.ChildViewModels);
                }
            }
        }
        /// <summary>
        /// Null or empty names are skipped and an existing key is kept, so re-adding a name never
        /// replaces the first row.
        /// </summary>
        internal void AddUserMap(string name, UserViewModel newUserViewModel)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (!UsersMap.ContainsKey(name))
            {
                this.UsersMap.Add(name, newUserViewModel);
            }
        }
        internal void RemoveUserMap(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            if (UsersMap.ContainsKey(name))
            {
                this.UsersMap.Remove(name);
            }
        }
        /// <summary>
        /// Removes the SysAdmin entry from the shared map itself, not from a copy, so after the
        /// first call that user is absent for every caller.
        /// </summary>
        internal Dictionary<string, UserViewModel> GetUserMap()
        {
            if (this.UsersMap.ContainsKey("SysAdmin"))
            {
                this.UsersMap.Remove("SysAdmin");
            }
            return this.UsersMap;
        }

        internal void AddPermissionMap(string name, PermissionViewModel permissionViewModel)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (!PermissionsMap.ContainsKey(name))
            {
                PermissionsMap.Add(name, permissionViewModel);
            }
        }

        internal void RemovePermissionMap(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (PermissionsMap.ContainsKey(name))
            {
                PermissionsMap.Remove(name);
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers see later additions and removals.
        /// </summary>
        internal Dictionary<string, PermissionViewModel> GetPermissionMap()
        {
            return this.PermissionsMap;
        }
        #endregion
    }
}
