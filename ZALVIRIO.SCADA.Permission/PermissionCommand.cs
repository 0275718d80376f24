/*
 * Handles login and permission checks for the permission module. Login checks a password and
 * issues a random token that maps to the user name in memory. Logout and VerifyPermissions look
 * tokens up in that map. Users are found by name across the whole user-group tree of the shared
 * PermissionManager. Tokens exist only in this object and stay valid until Logout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Permission
{
    /// <summary>
    /// 权限模块的命令对象：登录、注销、校验权限（数据服务 Web API 的 Permission/Login、Logout、
    /// VerifyPermissions、GetAllPermissions）
    /// </summary>
    public class PermissionCommand : BaseObject, IBaseCommand
    {
        /// <summary>
        /// Permissions and users are read from this manager on every call, so changes to it apply
        /// to the next call.
        /// </summary>
        private readonly PermissionManager _manager;

        /// <summary>
        /// 登录凭据 → 用户名
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();

        public PermissionCommand(PermissionManager manager)
        {
            _manager = manager;
            Name = "PermissionCommand";
        }

        public List<string> GetAllPermissionNames()
        {
            return _manager.Permissions.Select(p => p.Name).ToList();
        }

        /// <summary>
        /// 每个权限一项：Name、Description
        /// </summary>
        public List<Dictionary<string, object>> GetAllPermissions()
        {
            return _manager.Permissions.Select(p => new Dictionary<string, object> { { "Name", p.Name }, { "Description", p.Description } }).ToList();
        }

        /// <summary>
        /// 用户名与密码相符时返回凭据与用户的自动注销时间；用户不存在或密码错误时返回 null
        /// </summary>
        public LoginResult Login(string name, string passwd)
        {
            var user = FindUser(name);
            if (user == null || !user.CheckPassword(passwd))
            {
                Logger.Warn("登录失败：" + name);
                return null;
            }
            // The token is a 32-character hex GUID with no dashes; each login adds a new token, so
            // one user can hold several at once.
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = user.Name;
            // This permission list is taken at login time, while VerifyPermissions works it out
            // again on each call, so later grants count there but not here.
            return new LoginResult
            {
                Token = token,
                UserName = user.Name,
                AutoLogOffInterval = user.AutoLogOffInterval,
                Permissions = user.GetPermissions().Select(p => p.Name).ToList()
            };
        }

        public bool Logout(string token)
        {
            // Returns false for a null or unknown token, so a second Logout with the same token
            // returns false.
            return token != null && _tokens.TryRemove(token, out _);
        }

        /// <summary>
        /// 凭据有效且其用户拥有列出的每个权限
        /// </summary>
        public bool VerifyPermissions(List<string> permissions, string token)
        {
            if (token == null || !_tokens.TryGetValue(token, out var userName))
            {
                return false;
            }
            // The user is looked up again by name, so a user removed after login fails every
            // check.
            var user = FindUser(userName);
            if (user == null)
            {
                return false;
            }
            var owned = user.GetPermissions().Select(p => p.Name).ToList();
            // A null or empty list passes whenever the token is valid. For example, with owned
            // [A,B], a request for [A] is true and a request for [A,C] is false.
            return (permissions ?? new List<string>()).All(owned.Contains);
        }

        private User FindUser(string name)
        {
            // Returns the first user with that exact name in depth-first order, root group first;
            // null when there is no root group.
            return _manager.RootUserGroup?.GetAllUsers().FirstOrDefault(u => u.Name == name);
        }
    }

    /// <summary>
    /// 登录结果
    /// </summary>
    public class LoginResult
    {
        public string Token { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// 自动注销时间（分钟）
        /// </summary>
        public int AutoLogOffInterval { get; set; }

        public List<string> Permissions { get; set; }
    }
}
