/*
 * Backs the permission grid. It turns each Permission in the supplied collection into a
 * PermissionViewModel row. It keeps the permission map held by the parent tree node's
 * PermissionManagerViewModel in step with those rows. New rows get a name not yet in that map. A
 * rename moves the map entry to the new key and rewrites the matching name inside every user's
 * semicolon-separated Permission string. A delete clears the row's users and drops its map entry.
 * SaveModel empties the model collection and refills it from the rows in grid order, so between
 * load and save the rows hold the working state.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Permission;
using ZALVIRIO.SCADA.Common.Object;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.PermissionConfig.ViewModel
{
    public class PermissionsViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// 权限集合
        /// </summary>
        public ObjectCollection<PermissionManager, Permission.Permission> Permissions { get; set; }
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
        /// <param name="permissions">权限集合</param>
        public PermissionsViewModel(ObjectCollection<PermissionManager, Permission.Permission> permissions)
        {
            //绑定模型到视图模型与视图
            this.Permissions = permissions;
            // Model must be set before LoadModel runs at the end of the constructor, because
            // LoadModel reads the collection back from Model rather than from Permissions.
            this.Model = Permissions;
            //不使用默认模式
            this.HiddenToolInsetButton = true;
            this.HiddenToolOutPutButton = true;
            this.HiddenToolInputButton = true;
            this.HiddenToolBatchAddButton = true;
            this.LoadModel();
        }
        #endregion

        #region 新增
        /// <summary>
        /// 新增变量
        /// </summary>
        public override bool Add()
        {
            try
            {
                // The selected row, if any, only serves as a naming reference. The new permission
                // takes that row's prefix and the next free number. With no selection, the name
                // starts from "permission1".
                PermissionViewModel refPermissionViewModel = this.SelectedRow as PermissionViewModel;
                if (this.CreatePermission(refPermissionViewModel) == null)
                {
                    Logger.Info("新增用户时,新增的变量为null，不向下执行添加");
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 删除选定的行
        /// </summary>        
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                if (selectedBaseViewModel == null)
                {
                    return false;
                }
                //是权限，则解除与权限管理集合与其他用户之间的关系
                var permissionView = selectedBaseViewModel as PermissionViewModel;
                if (permissionView != null)
                {
                    // The row's user list is emptied before its map entry is dropped by name and
                    // the row is removed. Rows of other types skip both steps and are only removed
                    // from the grid.
                    permissionView.UserName = string.Empty;
                    this.TreeNodeViewModel.PermissionManagerViewModel.RemovePermissionMap(permissionView.Name);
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
        private PermissionViewModel CreatePermission(PermissionViewModel refPermissionViewModel)
        {
            PermissionViewModel newPermissionViewModel;
            try
            {
                var permissionName = string.Empty;
                if (refPermissionViewModel == null)
                {
                    permissionName = NewUserName("permission", 1);
                }
                else
                {
                    // The new name is the prefix returned by GetIOTagFrontName followed by one
                    // more than GetMaxNum's result. NewUserName bumps the number further while
                    // that name is taken.
                    var frontStr = this.GetIOTagFrontName(refPermissionViewModel.Name);
                    var maxNumber = this.GetMaxNum(frontStr);
                    permissionName = NewUserName(frontStr, maxNumber + 1);
                }
                Permission.Permission newPermission = new Permission.Permission(permissionName);
                newPermissionViewModel = new PermissionViewModel(newPermission);
                //订阅名称改变时的事件
                newPermissionViewModel.NameChanged += PermissionViewModel_NameChanged;
                //加入到权限管理集合中
                if (!this.TreeNodeViewModel.PermissionManagerViewModel.GetPermissionMap().ContainsKey(permissionName))
                {
                    // The map is keyed by permission name; an existing key is left as it is rather
                    // than overwritten.
                    this.TreeNodeViewModel.PermissionManagerViewModel.AddPermissionMap(newPermission.Name, newPermissionViewModel);
                }
                newPermissionViewModel.RowIsHitTestVisible = true;
                this.AddChild(newPermissionViewModel);
            }
            catch (System.Exception ex)
            {
                throw;
            }
            return newPermissionViewModel;
        }
        #endregion

        #region 命名方式
        /// <summary>
        /// 通用的新增名称生成.
        /// </summary>
        /// <param name="name">名称前缀</param>
        /// <param name="num">生成使用的编号.</param>
        /// <returns>新名称.</returns>
        public string NewUserName(string name, long num)
        {
            // The unmodified prefix is kept for the recursive call, so a blank prefix is again
            // replaced by "permission" at every level.
            var refName = name;
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "permission";
            }
            try
            {
                // Example: prefix "alarm" and num 3 give "alarm3". If "alarm3" is already a map
                // key, the method calls itself with 4, and so on, one recursion level per taken
                // name, until a free name is found.
                name = string.Format("{0}{1}", name, num.ToString().Trim());
                if (!this.VerifyName(name))
                {
                    name = this.NewUserName(refName, num + 1);
                }
            }
            catch (System.Exception ex)
            {
                throw;
            }
            return name;
        }

        /// <summary>
        /// 校验名称合法性.
        /// </summary>
        /// <param name="name">检验名称</param>
        /// <returns></returns>
        private bool VerifyName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            // Only emptiness and the permission map's keys are checked; a row whose name never
            // entered the map does not block that name.
            if (this.TreeNodeViewModel.PermissionManagerViewModel.GetPermissionMap().ContainsKey(name))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region 名称变更
        /// <summary>
        /// 权限视图中名称更改后的，同步其他关联
        /// </summary>
        /// <param name="sender">事件发送方</param>
        /// <param name="e">名称改变参数</param>
        private void PermissionViewModel_NameChanged(object sender, NameChangedEventArgs e)
        {
            //更新权限管理集合视图
            var reUserMap = this.TreeNodeViewModel.PermissionManagerViewModel.GetPermissionMap();
            var permissionViewModel = sender as PermissionViewModel;
            // The entry moves from the old key to the new one only when the new name is not
            // already a key. Otherwise the map keeps the old key and leaves the other entry
            // untouched. Users' permission strings are rewritten in both cases.
            if (!reUserMap.ContainsKey(e.NewName))
            {
                this.TreeNodeViewModel.PermissionManagerViewModel.RemovePermissionMap(e.OldName);
                this.TreeNodeViewModel.PermissionManagerViewModel.AddPermissionMap(e.NewName, permissionViewModel);
            }
            //更新用户中权限
            this.SyncPermissionName(e.OldName, e.NewName);
        }

        /// <summary>
        /// 更变新的名称，需要异步修改用户管理中
        /// </summary>
        /// <param name="oldPermissionName">旧名称</param>
        /// <param name="newPermissionName">新名称</param>
        private void SyncPermissionName(string oldPermissionName, string newPermissionName)
        {
            foreach (var keyValue in this.TreeNodeViewModel.PermissionManagerViewModel.GetUserMap())
            {
                var newPermissionStr = string.Empty;
                // Each user's Permission is a semicolon-separated list of permission names; users
                // with an empty list are skipped.
                var permissionStr = keyValue.Value.Permission;
                if (!string.IsNullOrEmpty(permissionStr))
                {
                    var permissionArr = permissionStr.Trim().Split(';').ToList();
                    if (permissionArr.Contains(oldPermissionName))
                    {
                        permissionArr.Remove(oldPermissionName);
                        // The new name is appended rather than put in the old one's place, so
                        // renaming b to x in "a;b;c" gives "a;c;x". The string is written back
                        // through UserViewModel.Permission. That setter does nothing when the text
                        // is unchanged, and otherwise re-syncs that user's membership in every
                        // permission.
                        permissionArr.Add(newPermissionName);
                    }
                    newPermissionStr = string.Join(";", permissionArr);
                    keyValue.Value.Permission = newPermissionStr;
                }
            }
        }
        #endregion

        #region 加载表格保存数据
        /// <summary>
        /// 加载
        /// </summary>
        public sealed override void LoadModel()
        {
            ObjectCollection<PermissionManager, Permission.Permission> permissions = this.Model as ObjectCollection<PermissionManager, Permission.Permission>;
            if (permissions == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
            if (permissions.Count > 0)
            {
                foreach (var permission in permissions)
                {
                    // One row per permission, each subscribed to the rename handler; the
                    // permission map is not touched here. An empty collection yields no rows.
                    PermissionViewModel permissionViewModel = new PermissionViewModel(permission);
                    permissionViewModel.NameChanged += this.PermissionViewModel_NameChanged;
                    this.AddChild(permissionViewModel);
                }
            }
        }

        /// <summary>
        /// 保存更改并稳定
        /// </summary>
        public override void SaveModel()
        {
            ObjectCollection<PermissionManager, Permission.Permission> permissions = this.Model as ObjectCollection<PermissionManager, Permission.Permission>;
            if (permissions == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
            // The collection is cleared first, then rebuilt in grid order after each row saves its
            // own model. Rows whose model is not a Permission are left out, and with no rows the
            // collection stays empty.
            permissions.Clear();
            if (ChildViewModels?.Count > 0)
            {
                foreach (BaseViewModel bvm in this.ChildViewModels)
                {
                    bvm.SaveModel();
                    var permission = bvm.Model as Permission.Permission;
                    if (permission != null)
                    {

                        permissions.Add(permission);
                    }
                }
            }
        }
        #endregion
    }
}
