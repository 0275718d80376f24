/*
 * Forms one node of the user tree. Each group holds its users and child groups, both collections
 * parented to the group, and GetAllUsers flattens the subtree recursively.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Permission
{
    /// <summary>
    /// 用户组：组内用户与下级用户组
    /// </summary>
    public class UserGroup : BaseObject
    {
        public UserGroup()
        {
            Users = new ObjectCollection<UserGroup, User>(this);
            UserGroups = new ObjectCollection<UserGroup, UserGroup>(this);
        }

        public ObjectCollection<UserGroup, User> Users { get; }

        public ObjectCollection<UserGroup, UserGroup> UserGroups { get; }

        /// <summary>
        /// 本组及各级下级组的用户，本组在前
        /// </summary>
        public IEnumerable<User> GetAllUsers()
        {
            // Enumeration is deferred, so the result reflects the groups as they are when it is
            // read.
            return Users.Concat(UserGroups.SelectMany(g => g.GetAllUsers()));
        }
    }
}
