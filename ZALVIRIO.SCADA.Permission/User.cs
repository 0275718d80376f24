/*
 * Holds a login account that keeps only a password hash. Password hashes plain text into
 * Md5Password, and CheckPassword hashes the candidate the same way and compares. GetPermissions
 * walks up the parents to the PermissionManager and picks the permissions that name this user.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Constant;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Permission
{
    /// <summary>
    /// 用户：文件中只保存密码的 MD5（UTF-8，32 位小写十六进制）
    /// </summary>
    public class User : BaseObject
    {
        public User()
        {
        }

        public User(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The hash is serialized even though it is private, so it survives a save and load;
        /// outside this class it is read only through GetPassword.
        /// </summary>
        [JsonProperty]
        private string Md5Password { get; set; }

        /// <summary>
        /// 设置密码：写入明文，保存其 MD5；写回当前的 MD5 时不变
        /// </summary>
        [JsonIgnore]
        public string Password
        {
            // Assigning null clears the stored hash, and CheckPassword then fails for any input.
            set { Md5Password = value == null || value == Md5Password ? value : SafetyUtil.MD5(value, Encoding.UTF8); }
        }

        public Level UserLevel { get; set; } = Level.ordinaryman;

        /// <summary>
        /// 自动注销时间（分钟）
        /// </summary>
        public int AutoLogOffInterval { get; set; } = 10;

        /// <summary>
        /// 密码的 MD5
        /// </summary>
        public string GetPassword()
        {
            return Md5Password;
        }

        /// <summary>
        /// 明文密码与保存的 MD5 相符；未设密码的用户不能通过
        /// </summary>
        public bool CheckPassword(string password)
        {
            return Md5Password != null && SafetyUtil.MD5(password, Encoding.UTF8) == Md5Password;
        }

        /// <summary>
        /// 拥有的权限：超级用户拥有全部权限，其他用户为授予其用户名的权限
        /// </summary>
        public List<Permission> GetPermissions()
        {
            var parent = Parent;
            // Climbs through any depth of nested groups; a user that isn't under a manager gets an
            // empty list.
            while (parent != null && !(parent is PermissionManager))
            {
                parent = parent.Parent;
            }
            var manager = parent as PermissionManager;
            if (manager == null)
            {
                return new List<Permission>();
            }
            // A sysadmin gets every permission in the collection, whatever its UserNames; other
            // users get only those whose list holds their exact name.
            return manager.Permissions.Where(p => UserLevel == Level.sysadmin || p.HasUser(Name)).ToList();
        }
    }
}
