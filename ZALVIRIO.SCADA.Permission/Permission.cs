/*
 * Stores one permission's grantees as a ';'-separated string of user names. Every check and change
 * splits that string into a list, skipping empty entries, and joins it back.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Permission
{
    /// <summary>
    /// 权限：授予的用户以用户名保存，多个用 ';' 分隔
    /// </summary>
    public class Permission : BaseObject
    {
        public Permission()
        {
        }

        public Permission(string name)
        {
            Name = name;
        }

        /// <summary>
        /// 拥有此权限的用户名，如 "user1;user2"
        /// </summary>
        public string UserNames { get; set; }

        public bool HasUser(string userName)
        {
            // The match is exact and case-sensitive on a whole name, and a null or empty name is
            // never granted.
            return !string.IsNullOrEmpty(userName) && GetUserNames().Contains(userName);
        }

        /// <summary>
        /// 授予用户；已授予时不变
        /// </summary>
        public void Grant(User user)
        {
            if (user == null || HasUser(user.Name))
            {
                return;
            }
            var names = GetUserNames();
            names.Add(user.Name);
            // For example "a;;b" plus user c becomes "a;b;c", because empty entries are dropped
            // when the string is rewritten.
            UserNames = string.Join(";", names);
        }

        /// <summary>
        /// 收回用户的权限；未授予时不变
        /// </summary>
        public void UnGrant(string userName)
        {
            var names = GetUserNames();
            // UserNames is rewritten only when a name was removed, so an ungranted name leaves the
            // string untouched.
            if (names.Remove(userName))
            {
                UserNames = string.Join(";", names);
            }
        }

        private List<string> GetUserNames()
        {
            // A null string gives an empty list.
            return (UserNames ?? string.Empty).Split(';').Where(n => n.Length > 0).ToList();
        }
    }
}
