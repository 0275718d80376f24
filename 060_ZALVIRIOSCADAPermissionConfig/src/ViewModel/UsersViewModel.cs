/*
 * Backs the users grid over a User collection and keeps the shared user map in the parent tree
 * node's PermissionManagerViewModel in step with its rows. A new user is named "userN" and entered
 * in the map. A rename moves the map key and rewrites the name inside every permission's
 * semicolon-separated UserName string. A delete clears the user's permissions before dropping its
 * map entry. SaveModel clears the model collection and refills it from the rows in grid order.
 * Rows at sysadmin level cannot be removed, and the delete button is disabled while such a row is
 * the only selection.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Permission;
using System;
using System.Linq;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.Common.Constant;
using System.Windows;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.PermissionConfig.ViewModel
{
    public class UsersViewModel : CustomDataGridViewModel
    {
        //与模型关联
        /// <summary>
        /// 用户组集合
        /// </summary>
        public ObjectCollection<UserGroup, User> Users { get; set; }
        /// <summary>
        /// 连接节点视图模型
        /// </summary>
        internal TreeNodeViewModel TreeNodeViewModel { get => Parent as TreeNodeViewModel; }
        //是否采用模型集合方式加载
        protected override bool IsModelMap { get; set; } = true;

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public UsersViewModel(ObjectCollection<UserGroup, User> users)
        {
            //绑定模型到视图模型与视图
            this.Users = users;
            // Model is set before LoadModel, which reads the collection back from it.
            this.Model = Users;
            //不使用默认模式
            this.HiddenToolInsetButton = true;
            this.HiddenToolOutPutButton = true;
            this.HiddenToolInputButton = true;
            this.HiddenToolBatchAddButton = true;
            this.LoadModel();
        }      

        #endregion

        #region 新增、删除

        /// <summary>
        /// 新增变量
        /// </summary>
        public override bool Add()
        {
            try
            {
                // CreateUser already adds the row; AddChild refuses the same name again, so it is kept once.
                UserViewModel newUserViewModel = this.CreateUser();
                if (newUserViewModel == null)
                {
                    Logger.Info("新增用户时,新增的变量为null，不向下执行添加");
                    return false;
                }
                this.AddChild(newUserViewModel);
                return true;
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 删除
        /// </summary>        
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                if (selectedBaseViewModel == null)
                {
                    return false;
                }
                var userView = selectedBaseViewModel as UserViewModel;
                // A row at sysadmin level is refused and reported as not removed. A row that is
                // not a UserViewModel falls through and is only removed from the grid.
                if (userView?.UserLevel == Level.sysadmin.ToString())
                {
                    return false;
                }
                //是用户，则解除与权限管理集合与其他用户之间的关系
                if (userView != null)
                {
                    // Clearing Permission runs the row's SyncPermission, taking this user off the
                    // permission rows before its map entry and the row itself go.
                    userView.Permission = string.Empty;
                    this.TreeNodeViewModel.PermissionManagerViewModel.RemoveUserMap(userView.Name);
                }
                this.RemoveChild(selectedBaseViewModel, true);
                return true;
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        #endregion

        #region 新增行
        /// <summary>
        /// 创建变量.
        /// </summary>
        /// <returns>新增变量视图.</returns>
        private UserViewModel CreateUser()
        {
            UserViewModel newUserViewModel;
            try
            {
                // Names start at "user1" and count up past any name already in the user map.
                var userName = this.NewUserName("user", 1);
                User user = new User(userName);
                newUserViewModel = new UserViewModel(user);
                // With no tree node or no user map the row is still created, just not registered
                // in the map.
                var userMap = this.TreeNodeViewModel?.PermissionManagerViewModel.GetUserMap();
                if (userMap != null)
                {
                    if (!userMap.ContainsKey(userName))
                    {
                        this.TreeNodeViewModel.PermissionManagerViewModel.AddUserMap(user.Name, newUserViewModel);
                    }
                }
                // New users start at the ordinary level. The rename handler is attached so later
                // renames update the map and the permissions.
                newUserViewModel.UserLevel = Level.ordinaryman.ToString();
                newUserViewModel.RowIsHitTestVisible = true;
                newUserViewModel.NameChanged += this.UserViewModel_NameChanged;
                this.AddChild(newUserViewModel);
            }
            catch (System.Exception ex)
            {
                throw;
            }
            return newUserViewModel;
        }


        #endregion

        #region 命名方式

        /// <summary>
        /// 通用的新增名称生成
        /// </summary>
        /// <param name="num">生成使用的编号</param>
        /// <returns>新名称.</returns>
        public string NewUserName(string name, int num)
        {
            var refName = name;
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "user";
            }
            try
            {
                // Example: with "user1" and "user2" in the map, the calls with 1 and 2 fail
                // VerifyName and the call with 3 returns "user3". The original prefix is passed
                // on, so a blank one is again replaced by "user".
                name = string.Format("{0}{1}", name, num.ToString().Trim());
                if (!this.VerifyName(name))
                {
                    name = this.NewUserName(refName, num + 1);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return name;
        }

        /// <summary>
        /// 校验名称合法性
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool VerifyName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            // A null user map accepts any non-empty name.
            if (this.TreeNodeViewModel.PermissionManagerViewModel.GetUserMap() != null
                && this.TreeNodeViewModel.PermissionManagerViewModel.GetUserMap().ContainsKey(name))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 用户视图中名称更改后的，同步其他关联
        /// </summary>
        /// <param name="sender">事件发送方</param>
        /// <param name="e">名称改变参数</param>
        private void UserViewModel_NameChanged(object sender, NameChangedEventArgs e)
        {
            //更新用户集合视图
            var userMap = this.TreeNodeViewModel.PermissionManagerViewModel.GetUserMap();
            var userViewModel = sender as UserViewModel;
            // The map key moves only when the new name is free; the permissions' user lists are
            // rewritten either way.
            if (!userMap.ContainsKey(e.NewName))
            {
                this.TreeNodeViewModel.PermissionManagerViewModel.RemoveUserMap(e.OldName);
                this.TreeNodeViewModel.PermissionManagerViewModel.AddUserMap(e.NewName, userViewModel);
            }
            //更新权限中用户
            this.SyncUserName(e.OldName, e.NewName);
        }

        /// <summary>
        /// 更变新的名称，需要异步修改权限管理中
        /// </summary>
        /// <param name="oldUserName">旧名称</param>
        /// <param name="newUserName">新名称</param>
        private void SyncUserName(string oldUserName, string newUserName)
        {
            // Empty names or an unchanged name leave the permissions alone.
            if (string.IsNullOrEmpty(oldUserName) || string.IsNullOrEmpty(newUserName) || oldUserName == newUserName)
            {
                return;
            }
            foreach (var keyValue in this.TreeNodeViewModel.PermissionManagerViewModel.GetPermissionMap())
            {
                var newUserNameStr = string.Empty;
                var userNameStr = keyValue.Value.UserName;
                if (!string.IsNullOrEmpty(userNameStr))
                {
                    var userNameArr = userNameStr.Trim().Split(';').ToList();
                    if (userNameArr.Contains(oldUserName))
                    {
                        userNameArr.Remove(oldUserName);
                        // The new name is appended rather than put in the old one's place, so
                        // renaming u1 to x in "u1;u2" gives "u2;x". Permissions with an empty user
                        // list are skipped.
                        userNameArr.Add(newUserName);
                    }
                    newUserNameStr = string.Join(";", userNameArr);
                    keyValue.Value.UserName = newUserNameStr;
                }
            }
        }
        #endregion

        #region 加载数据保存模型数据
        /// <summary>
        /// 加载
        /// </summary>
        public sealed override void LoadModel()
        {
            ObjectCollection<UserGroup, User> users = this.Model as ObjectCollection<UserGroup, User>;
            if (users == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
            if (users.Count > 0)
            {
                foreach (var user in users)
                {
                    // One row per user, each subscribed to the rename handler. The delete button
                    // state is set once all rows exist; an empty collection skips both.
                    UserViewModel userViewModel = new UserViewModel(user);
                    userViewModel.NameChanged += this.UserViewModel_NameChanged;
                    this.AddChild(userViewModel);
                }
                JudgeIfButtonDeleteIsEnable();
            }
        }

        /// <summary>
        /// 保存更改并刷新
        /// </summary>
        public override void SaveModel()
        {
            ObjectCollection<UserGroup, User> users = this.Model as ObjectCollection<UserGroup, User>;
            if (users == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // Cleared first and rebuilt in grid order after each row saves; rows without a User
            // model are left out.
            users.Clear();
            if (ChildViewModels?.Count > 0)
            {
                foreach (BaseViewModel bvm in this.ChildViewModels)
                {
                    bvm.SaveModel();
                    var user = bvm.Model as User;
                    if (user != null)
                    {
                        users.Add(user);
                    }
                }
            }
        }

        /// <summary>
        /// 选中行发生变化时，若是空返回，若选中的为admin则不可删除，若为用户则可删除.
        /// </summary>
        /// <returns></returns>
        public override bool JudgeIfButtonDeleteIsEnable()
        {
            // Delete is off when there is no selection list or when a single sysadmin row is
            // selected. A multiple selection that includes such a row enables it, and Remove then
            // refuses that row.
            if (SelectedRows == null || (SelectedRows.Count == 1 && ((SelectedRow as UserViewModel)?.UserLevel == Level.sysadmin.ToString())))
            {
                IsDeleteEnabled = false;
            }
            else
            {
                IsDeleteEnabled = true;
            }
            return IsDeleteEnabled;
        }

        /// <summary>
        /// Recomputes the delete button state on every selection change.
        /// </summary>
        public override void SelectRowChanged(BaseViewModel baseViewModel)
        {
            JudgeIfButtonDeleteIsEnable();
        }
        #endregion
    }
}
