/*
 * Represents one user row in the users grid over a User model. LoadModel copies the model into
 * bindable properties and SaveModel writes them back. Permissions live in one semicolon-separated
 * string of permission names. Every change to that string runs SyncPermission, which walks the
 * permission map reached through the parent UsersViewModel and adds or removes this user's name on
 * each permission row. Grid columns come from the CustomDatagridColAttribute on the properties. A
 * user named "SysAdmin" is shown disabled, keeps the full level list and has its permissions
 * skipped on save.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICore.Workbench;
using System.Linq;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.Common.Constant;
using System.Windows;
using ZALVIRIO.SCADA.Permission;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using PermissionCommand = ZALVIRIO.SCADA.Permission.Permission;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.PermissionConfig.View;

namespace ZALVIRIO.SCADA.PermissionConfig.ViewModel
{
    public class UserViewModel : BaseCustomDataGridRow
    {
        #region 成员变量

        /// <summary>
        /// Semicolon-separated permission names such as "a;b". Change it through Permission so that
        /// the membership sync runs.
        /// </summary>
        private string _permission;//拥有的权限

        /// <summary>
        /// 用户名称.
        /// </summary>
        [CustomDatagridColAttribute(ColumnType.StringCol, "用户名", "Name", IsEnableSource = "IsEnabled")]
        public override string Name
        {
            get => base.Name;
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Holds the value shown in the password column. LoadModel fills it straight from the
        /// model, bypassing the length rule in the setter.
        /// </summary>
        private string _md5Password;

        /// <summary>
        /// 用户密码.
        /// </summary>
        [CustomDatagridColAttribute(ColumnType.PasswordCol, "密码", "Md5Password", Order = 2)]
        public string Md5Password
        {
            get => _md5Password;
            set
            {
                if (_md5Password != value)
                {
                    // Only values shorter than 32 characters are taken, copied into Password and
                    // flagged as modified. Longer values are dropped, but PropertyChanged is
                    // raised either way, so the cell re-reads the kept value.
                    if (value.Length < 32)
                    {
                        _md5Password = value;
                        this.Password = value;
                        this.IsModify = true;
                    }
                }

                OnPropertyChanged("Md5Password");
            }
        }

        /// <summary>
        /// 用户密码.
        /// </summary>
        public string Password
        {
            // Set only through Md5Password and null until the password cell is edited. SaveModel
            // then falls back to _md5Password, so an unedited row writes the loaded value back.
            get;
            set;
        }

        /// <summary>
        /// 拥有的权限列表
        /// </summary>
        [CustomDatagridColAttribute(ColumnType.PermissionCol, "权限", "Permission", Order = 3, ChooseButtonCommand = "EditPermissionCommand", DeleteButtonCommand = "DeletePermissionCommand", MinWidth = 200, MaxWidth = 400, IsEnableSource = "IsEnabled", IsReadOnlySource = "ReadOnly")]
        public string Permission
        {
            get => _permission;
            set
            {
                // An unchanged string does nothing. A new one marks the row modified and re-syncs
                // this user across all permission rows before the grid is notified.
                if (_permission != value)
                {
                    this._permission = value;
                    this.IsModify = true;
                    this.SyncPermission(value);
                    OnPropertyChanged("Permission");
                }
            }
        }


        private string _autoLogOffInterval;//自动登出

        /// <summary>
        /// 时间
        /// </summary>
        [CustomDatagridColAttribute(ColumnType.StringCol, "自动注销时间(分钟)", "AutoLogOffInterval", isNumberCol = true, Order = 4)]
        public string AutoLogOffInterval
        {
            get => _autoLogOffInterval;
            set
            {
                if (_autoLogOffInterval != value)
                {
                    // A value that does not parse, or parses to zero or less, is ignored without
                    // notification. So "15" is stored, while "0", "-5" or "abc" leave the old
                    // value.
                    int.TryParse(value, out int num);
                    if (num > 0)
                    {
                        this._autoLogOffInterval = value;
                        this.IsModify = true;
                        OnPropertyChanged("AutoLogOffInterval");
                    }
                }
            }
        }

        private string _description = "";

        //用户描述
        /// <summary>
        /// 用户描述.
        /// </summary>
        [CustomDatagridColAttribute(ColumnType.StringCol, "描述", "Description", MinWidth = 255, Order = 10)]
        public string Description
        {
            get => _description;
            set
            {
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                    this.IsModify = true;
                }
            }
        }


        private Dictionary<int, string> _dicLevel;
        private int _userLevelIndex;
        //用户等级
        [CustomDatagridColAttribute(ColumnType.ComboBoxCol, "等级", "UserLevelIndex", Order = 1, ComboBoxItemSource = "DicLevel", ComboBoxTxtDataSource = "UserLevel", IsEnableSource = "IsEnabled")]
        public string UserLevel
        {
            // The combo column binds its selection to UserLevelIndex and shows this text.
            // SaveModel parses the text back into a Level, ignoring case.
            get => _userLevel;
            set
            {
                if (_userLevel != value)
                {
                    _userLevel = value;
                    this.IsModify = true;
                    OnPropertyChanged("UserLevel");
                }
            }
        }

        public UICommand EditPermissionCommand { get; set; }

        public UICommand DeletePermissionCommand { get; set; }

        public int UserLevelIndex
        {
            get => _userLevelIndex;
            set
            {
                if (_userLevelIndex != value)
                {
                    _userLevelIndex = value;
                    OnPropertyChanged("UserLevelIndex");
                    this.IsModify = true;
                }

                // Runs even when the index is unchanged, rebuilding UserLevel from DicLevel. An
                // index missing from the dictionary, or a null DicLevel, gives an empty level.
                // With the two-entry list LoadModel sets for ordinary users, index 2 gives
                // "admin".
                if (DicLevel?.ContainsKey(_userLevelIndex) ?? false)
                {
                    UserLevel = DicLevel[_userLevelIndex];
                }
                else
                {
                    UserLevel = string.Empty;
                }
            }
        }

        private bool _isEnabled;

        public bool ReadOnly { get; set; } = true;

        public bool IsEnabled
        {
            get => _isEnabled;

            set
            {
                if (_isEnabled != value)
                {
                    this._isEnabled = value;

                    // Disabling also stops the row from taking hit tests; enabling it again does
                    // not restore RowIsHitTestVisible.
                    if (!value)
                    {
                        RowIsHitTestVisible = false;
                    }

                    OnPropertyChanged("IsEnabled");
                }
            }

        }

        /// <summary>
        /// Null until the row belongs to a UsersViewModel. In that state SyncPermission and
        /// CheckNameValid skip the map work, while EditPermission and SaveModel dereference it.
        /// </summary>
        public UsersViewModel UsersViewModel => this.Parent as UsersViewModel;

        public Dictionary<int, string> DicLevel
        {
            get => _dicLevel;
            set
            {
                if (this._dicLevel != value)
                {
                    this._dicLevel = value;
                    this.OnPropertyChanged("DicLevel");
                }
            }
        }

        protected override bool IsModelMap { get; set; } = true;
        #endregion

        #region 构造
        /// <summary>
        /// 构造函数.
        /// </summary>
        public UserViewModel(User user)
        {
            // 确定模型对象
            if (user == null)
            {
                user = new User(string.Empty);
            }
            // Starts as the full Level dictionary; LoadModel narrows it for every user except
            // "SysAdmin".
            DicLevel = EnumHelper.ConvertEnumToDictionary<Level, int, string>();
            this.Model = user;
            this.EditPermissionCommand = new UICommand(this.EditPermission);
            this.DeletePermissionCommand = new UICommand(this.DeletePermission);
            this.LoadModel();
        }

        #endregion
        private string _userLevel;
        /// <summary>
        /// 编辑权限
        /// </summary>
        public object EditPermission(params object[] parameters)
        {
            // The dialog gets the shared permission map and the current string. The result is read
            // from the view's InitString after ShowWindow returns and assigned through Permission.
            // An unchanged result does nothing; a changed one re-syncs membership.
            EditPermissionView editPermissionView = new EditPermissionView(this.UsersViewModel.TreeNodeViewModel.PermissionManagerViewModel.GetPermissionMap(), this.Permission);
            ScadaWorkbenchManager.ShowWindow(editPermissionView.CreateWindowSetting());
            this.Permission = editPermissionView.ViewModule.InitString; //将处理后的用户字符串重新赋给权限值为显示
            return null;
        }

        /// <summary>
        /// 权限列表转权限名称字符串
        /// </summary>
        /// <returns></returns>
        private string PermissionString(List<PermissionCommand> list)
        {
            string str = string.Empty;
            if (list == null || list.Count == 0)
            {
                return str;
            }
            foreach (var item in list)
            {
                // Each name is followed by ';' and the last separator is cut off, so names a and b
                // give "a;b;" and then "a;b". A null or empty list gives "".
                str = str + item.Name + ";";
            }
            return str.Substring(0, str.Length - 1);
        }

        /// <summary>
        /// 校验名称，若是已经存在这个名称返回未否
        /// </summary>
        /// <param name="name"></param>
        /// <returns>若不存在就返回true</returns>
        protected override bool CheckNameValid(string name)
        {
            if (!base.CheckNameValid(name))
            {
                return false;
            }
            if (this.UsersViewModel == null)
            {
                return true;
            }
            //若管理中含有相同的名称，则提示并返回
            var us = this.UsersViewModel?.TreeNodeViewModel.PermissionManagerViewModel.GetUserMap();
            // With a parent but no user map the name is rejected; without a parent any name that
            // passes the base check is accepted. SysAdmin is left out of the map but is a user too.
            return us != null && !us.ContainsKey(name) && name != "SysAdmin";
        }

        /// <summary>
        /// 添加权限
        /// </summary>
        public void AddPermission(string permissionName)
        {
            if (string.IsNullOrEmpty(permissionName))
            {
                return;
            }
            // An empty list is set directly. Otherwise the name is appended unless already
            // present, so adding c to "a;b" gives "a;b;c" and adding a leaves it unchanged.
            if (string.IsNullOrEmpty(this.Permission))
            {
                this.Permission = permissionName;
                return;
            }
            List<string> permissonList = this.Permission?.Trim().Split(';').ToList();
            if (permissonList.Contains(permissionName))
            {
                return;
            }
            permissonList.Add(permissionName);
            this.Permission = string.Join(";", permissonList);
        }

        /// <summary>
        /// 删除变量
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object DeletePermission(object[] paremeters)
        {
            // Clearing the string runs SyncPermission with "". That splits into one empty entry,
            // which matches no non-empty permission key, so this user is removed from those
            // permission rows.
            this.Permission = string.Empty;
            return null;
        }

        /// <summary>
        /// 删除权限
        /// </summary>
        public void RemovePermission(string permissionName)
        {
            if (string.IsNullOrEmpty(permissionName))
            {
                return;
            }
            List<string> permissonList = this.Permission?.Trim().Split(';').ToList();
            // A name not in the list leaves Permission untouched. Otherwise its first occurrence
            // is removed, so removing b from "a;b;c" gives "a;c".
            if (permissonList == null || !permissonList.Contains(permissionName))
            {
                return;
            }
            permissonList.Remove(permissionName);
            this.Permission = string.Join(";", permissonList);
        }

        /// <summary>
        /// 选中的权限变更，对应变更权限下的用户
        /// </summary>
        private void SyncPermission(string permissionName)
        {
            // Membership is rewritten for every permission in the map, not just the changed ones.
            // Each permission named in the string gets this user added, and every other one gets
            // it removed. With no parent, an empty map or a null string, nothing happens.
            List<string> permissonList = permissionName?.Trim().Split(';').ToList();
            var permissionMap = this.UsersViewModel?.TreeNodeViewModel.PermissionManagerViewModel.GetPermissionMap();
            if (permissionMap == null || permissionMap.Count == 0)
            {
                return;
            }
            if (permissonList == null)
            {
                return;
            }
            foreach (var pPermission in permissionMap)
            {
                if (permissonList.Contains(pPermission.Key))
                {
                    pPermission.Value.AddUser(this.Name);
                }
                else
                {
                    pPermission.Value.RemoveUser(this.Name);
                }
            }
        }
        #region 加载模型到表格，表格保存数据到模型
        /// <summary>
        /// 载入模型.
        /// </summary>
        public sealed override void LoadModel()
        {
            User user = this.Model as User;
            if (user == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                this.Name = user.Name;
                // Password and logoff interval go straight to their fields, skipping the setters'
                // checks, so a model interval of 0 shows as "0". Permission goes through its
                // setter and therefore syncs membership.
                this._md5Password = user.GetPassword();
                this.UserLevel = user.UserLevel.ToString();
                this.Permission = PermissionString(user.GetPermissions()); // 将对象集合转为字符串
                this._autoLogOffInterval = Convert.ToString(user.AutoLogOffInterval);
                this.Description = user.Description;
                // Only the exact name "SysAdmin" is disabled and keeps the full level dictionary.
                // All other users get the two-entry list keyed 1 and 2.
                if (this.Name == "SysAdmin")
                {
                    this.IsEnabled = false;
                }
                else
                {
                    this.IsEnabled = true;
                    this.DicLevel = new Dictionary<int, string>() { { 1, Level.ordinaryman.ToString() }, { 2, Level.admin.ToString() } };
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            // The setters above flag the row as modified, so the flag is reset after loading, even
            // when an exception was logged part way.
            this.IsModify = false;
        }


        /// <summary>
        /// 保存模型.
        /// </summary>
        public override void SaveModel()
        {
            try
            {
                User user = this.Model as User;
                if (user == null)
                {
                    Logger.Info("Model is Null");
                    return;
                }
                user.Name = this.Name;
                user.Description = this.Description;
                user.Password = this.Password ?? _md5Password;
                // An empty or unknown level makes Enum.Parse throw. The catch logs it, and the
                // fields after this one are not written.
                user.UserLevel = (Level)Enum.Parse(typeof(Level), this.UserLevel, true);
                if (!int.TryParse(this.AutoLogOffInterval, out int autoLogOffInterval))
                {
                    // A missing or non-numeric interval is saved as 10.
                    autoLogOffInterval = 10;
                }
                user.AutoLogOffInterval = autoLogOffInterval;
                if (user.Name == "SysAdmin")
                {
                    // The "SysAdmin" user stops here, after its basic fields are written but
                    // before any permission work.
                    return;//超级用户默认拥有初始化权限 与整个系统中所有权限，不需要处理权限
                }
                if (string.IsNullOrEmpty(this.Permission))
                {
                    this.Permission = string.Empty;
                }
                //同步权限管理中用户的权限
                var permissionMap = this.UsersViewModel.TreeNodeViewModel.PermissionManagerViewModel.GetPermissionMap();
                if (permissionMap == null || permissionMap.Count == 0)
                {
                    return;
                }
                // Every permission row in the map saves its model and user names, not only the
                // rows this user belongs to.
                foreach (var pPermission in permissionMap)
                {
                    pPermission.Value.SaveModel();
                    pPermission.Value.SaveUserName(pPermission.Value.UserName);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
        #endregion
    }
}
