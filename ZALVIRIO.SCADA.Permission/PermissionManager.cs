/*
 * Holds the permission module's data: a flat collection of permissions and a tree of user groups.
 * Both are parented to this object, so a User can climb its parents to reach Permissions. The
 * command object built here is excluded from JSON.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Permission
{
    /// <summary>
    /// 权限模块的内容（模块文件即其 JSON）：权限列表与用户组树
    /// </summary>
    public class PermissionManager : BaseObject
    {
        private UserGroup _rootUserGroup;

        public PermissionManager()
        {
            Name = "PermissionManager";
            Permissions = new ObjectCollection<PermissionManager, Permission>(this);
            PermissionCommand = new PermissionCommand(this);
            RootUserGroup = new UserGroup { Name = "Users" };
        }

        /// <summary>
        /// 根用户组
        /// </summary>
        public UserGroup RootUserGroup
        {
            get => _rootUserGroup;
            set
            {
                _rootUserGroup = value;
                // Any root assigned here, including one read from JSON, gets this manager as
                // parent; with a null root FindUser finds no one.
                if (value != null)
                {
                    value.Parent = this;
                }
            }
        }

        public ObjectCollection<PermissionManager, Permission> Permissions { get; }

        [JsonIgnore]
        public PermissionCommand PermissionCommand { get; }
    }
}
