/*
 * One data-grid row editing a Permission: its name, a semicolon-separated list of user names and a
 * description. Every change to UserName goes to the shared user rows of PermissionManagerViewModel
 * through SyncUser, which calls AddPermission or RemovePermission on each registered user so both
 * sides show the same assignment. The user column's choose and delete buttons run EditUser and
 * DeleteUser, and AddUser and RemoveUser edit the list from outside. LoadModel copies the
 * Permission into the row and SaveModel copies it back. SaveUserName grants or revokes the model's
 * users directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Permission;
using ZALVIRIO.SCADA.PermissionConfig.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.PermissionConfig.ViewModel
{
	public class PermissionViewModel : BaseCustomDataGridRow
	{
		#region Commands
		public UICommand EditUserCommand { get; set; }
		public UICommand DeleteUserCommand { get; set; }
		#endregion

		#region Properties
        protected override bool IsModelMap { get; set; } = true;
        /// <summary>
        /// Named as IsReadOnlySource of the user column below; defaults to true.
        /// </summary>
        public bool ReadOnly { get; set; } = true;
		public PermissionsViewModel PermissionsViewModel => this.Parent as PermissionsViewModel;
		#endregion


		public PermissionViewModel(Permission.Permission permission)
		{
			if (permission == null)
			{
                // A null argument is replaced by a Permission with an empty name, so Model is set
                // after construction.
                permission = new Permission.Permission("");
            }
            this.Model = permission;
            this.EditUserCommand = new UICommand(new Common.Command.CustomDelegate.DelegateCommand(EditUser));
            this.DeleteUserCommand = new UICommand(new Common.Command.CustomDelegate.DelegateCommand(DeleteUser));

            // If the row has no PermissionsViewModel parent yet, the UserName set in LoadModel
            // finds no user map and SyncUser returns without touching users.
            LoadModel();
        }

		#region override functions
        [CustomDatagridCol(ColumnType.Text, "权限名", nameof(Name))]
        public override string Name
        {
            get => base.Name;

            set => base.Name = value;
        }

        private string _userName;

        /// <summary>
        /// The cell shows the joined user names and wires its choose and delete buttons to
        /// EditUserCommand and DeleteUserCommand by property name.
        /// </summary>
        [CustomDatagridCol(ColumnType.UserGroup, "用户", nameof(UserName),
            Order = 1,
			IsReadOnlySource = nameof(PermissionViewModel.ReadOnly),
            ChooseButtonCommand = nameof(PermissionViewModel.EditUserCommand),
            DeleteButtonCommand = nameof(PermissionViewModel.DeleteUserCommand),
            MinWidth = 200,
            MaxWidth = 400)]
		public string UserName
		{ 
			get => _userName;
			set
			{
				if (_userName != value)
				{
                    _userName = value;
					this.OnPropertyChanged(nameof(UserName));
					this.IsModify = true;

                    // This runs only when the value actually changes, so assigning the same list
                    // again does not resync users.
                    this.SyncUser(value);
                }
			}
		}

        /// <summary>
        /// 点击按钮删除用户
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object DeleteUser(object[] paremeters)
        {
            // Clearing the list makes SyncUser split an empty string into one empty entry, which
            // matches no user, so every registered user gets RemovePermission for this name.
            this.UserName = string.Empty;

            return null;
        }

        /// <summary>
        /// 点击按钮编辑用户
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object EditUser(object[] paremeters)
        {
            // GetUserMap has already dropped SysAdmin from the shared dictionary, so this second
            // removal finds nothing to remove.
            Dictionary<string, UserViewModel> dicSource = PermissionsViewModel.TreeNodeViewModel.PermissionManagerViewModel.GetUserMap();
            dicSource.Remove("SysAdmin");

            var editUsersView = new EditUserView(dicSource, this.UserName);
            ScadaWorkbenchManager.ShowWindow(editUsersView.CreateWindowSetting());
            // The row's list is replaced by the InitString held by the dialog's ViewModule after
            // the window is shown; assigning it triggers the sync.
            this.UserName = editUsersView.ViewModule.InitString;

            return null;
        }

        string _description = "";

        [CustomDatagridCol(ColumnType.Text, "描述", nameof(Description), MinWidth = 255)]
        public string Description
        {
            get => _description;
            set
            {
                if (value != _description)
                {
                    _description = value;

                    IsModify = true;
                    this.OnPropertyChanged(nameof(Description));
                }
            }
        }

        #endregion  
        /// <summary>
        /// Exceptions from the property setters, including those raised while syncing users, are
        /// logged and the rest of the copy is skipped; e.g. a failure on UserName leaves
        /// Description uncopied.
        /// </summary>
        public sealed override void LoadModel()
        {
            Permission.Permission permission = this.Model as Permission.Permission;
            if (permission == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                this.Name = permission.Name;
                this.UserName = permission.UserNames;
                this.Description = permission.Description;
            }
            catch (Exception e)
            {
                Logger.Info(e.Message);
            }
        }

        public override void SaveModel()
        {
            Permission.Permission permission = this.Model as Permission.Permission;
            if (permission == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                permission.Name =this. Name;
                permission.UserNames = this.UserName;
                permission.Description = this.Description;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        /// <summary>
        /// 保存用户名称
        /// </summary>
        public void SaveUserName(string userName)
        {
            // Split on ';' without trimming, so "a; b" yields "a" and " b", and the second matches
            // no user name.
            var userNames = userName?.Split(';').ToList();
            if (userNames != null)
            {
                var dicUsers = PermissionsViewModel.TreeNodeViewModel.PermissionManagerViewModel.GetUserMap();
                var permission = Model as Permission.Permission;
                if (permission != null)
                {
                    if (dicUsers == null || dicUsers.Count == 0)
                    {
                        return;
                    }

                    // Every User in the shared map is either granted or ungranted by its model
                    // Name, so users left out of the list lose this permission on the model. E.g.
                    // list "a" with users a and b in the map grants a and ungrants b.
                    foreach (var user in dicUsers.Values)
                    {
                        var u = user.Model as User;
                        if (u != null)
                        {
                            if (userNames.Contains(u.Name))
                            {
                                permission.Grant(u);
                            }
                            else
                            {
                                permission.UnGrant(u.Name);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 从外部新增用户（通过编辑界面）
        /// </summary>
        /// <param name="userName"></param>
        public void AddUser(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return;
            }

            // An empty list takes the name as it is, with no leading separator.
            if (string.IsNullOrEmpty(this.UserName))
            {
                this.UserName = userName;
                return;
            }

            // E.g. "a;b" plus "c" becomes "a;b;c"; adding "a" leaves it unchanged.
            var tempUserNames = UserName?.Trim().Split(';').ToList(); ;
            if (tempUserNames.Contains(userName))
            {
                return;
            }

            tempUserNames.Add(userName);
            this.UserName = string.Join(";", tempUserNames);
        }

        /// <summary>
        /// 从外部删除用户（通过编辑界面）
        /// </summary>
        /// <param name="userName"></param>
        public void RemoveUser(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return;
            }

            var tempUserNames = UserName?.Trim().Split(';').ToList(); ;
            if (tempUserNames == null || !tempUserNames.Contains(userName))
            {
                return;
            }

            // E.g. removing "b" from "a;b;c" gives "a;c"; only the first matching entry is
            // removed.
            tempUserNames.Remove(userName);
            this.UserName = string.Join(";", tempUserNames);
        }


        /// <summary>
        /// Makes each registered user's permission list match this row. Users whose map key is in
        /// the list get this permission name added, and all others get it removed. E.g. with users
        /// a, b and c and the list "a;c", a and c gain it and b loses it.
        /// </summary>
        private void SyncUser(string userName)
        {
            var userNames = userName?.Trim().Split(';').ToList();

            var dicUsers = this.PermissionsViewModel?.TreeNodeViewModel.PermissionManagerViewModel.GetUserMap();
            if (dicUsers == null || dicUsers.Count == 0)
            {
                return;
            }
            else
            {
                foreach (var keyValuePair in dicUsers)
                {
                    if (userNames.Contains(keyValuePair.Key))
                    {
                        keyValuePair.Value.AddPermission(this.Name);
                    }
                    else
                    {
                        keyValuePair.Value.RemovePermission(this.Name);
                    }
                }
            }
        }

        /// <summary>
        /// A name passes only if the base check accepts it and, once the row belongs to a
        /// collection, no permission is already registered under that name in the shared map; a row
        /// without a parent accepts any name the base check allows.
        /// </summary>
        protected override bool CheckNameValid(string name)
        {
            if (!base.CheckNameValid(name))
            {
                return false;
            }

            if (this.PermissionsViewModel == null)
            {
                return true;
            }

            var dicPermission = this.PermissionsViewModel?.TreeNodeViewModel.PermissionManagerViewModel.GetPermissionMap();
            return dicPermission != null && !dicPermission.ContainsKey(name);
        }
	}
}
