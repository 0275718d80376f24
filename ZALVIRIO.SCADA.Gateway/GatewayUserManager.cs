/*
 * Keeps the gateway user list, loaded from a JSON file, and login sessions keyed by random tokens.
 * _syncRoot guards the list, and the sessions live in a concurrent dictionary. A session stores
 * only the user name, so each GetUser looks the user up again in the current list. Tokens expire
 * on a sliding timeout that is checked only when GetUser is called. Change saves edits to the list
 * and drops sessions whose user no longer exists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.Gateway
{
    /// <summary>
    /// 网关用户与登录令牌。用户保存在程序目录下 Config/GatewayUsers.json；没有该文件时只有管理员
    /// admin，密码为默认密码（组态工具登录后要求修改）
    /// </summary>
    public class GatewayUserManager
    {
        public const string DefaultPassword = "123456";
        public const int Normal = 1;
        /// <summary>
        /// HasPermission lets this level pass every check, whatever its Permissions list holds.
        /// </summary>
        public const int Administrator = 2;

        private readonly object _syncRoot = new object();
        private readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();
        private readonly TimeSpan _tokenTimeout;
        private List<GatewayUser> _users;

        public GatewayUserManager(TimeSpan tokenTimeout)
        {
            _tokenTimeout = tokenTimeout;
            var repository = new JsonRepository(UsersFile);
            repository.Load(typeof(List<GatewayUser>));
            // When loading yields no list, only the default admin exists, and it is written to
            // disk only by a later successful Change.
            _users = repository.Model as List<GatewayUser> ?? new List<GatewayUser>
            {
                new GatewayUser { Name = "admin", Password = Hash(DefaultPassword), UserLevel = Administrator }
            };
        }

        public static string UsersFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Config", "GatewayUsers.json"); }
        }

        public List<GatewayUser> Users
        {
            get
            {
                lock (_syncRoot)
                {
                    // Callers get a new list, but its elements are the same user objects as in the
                    // live list.
                    return _users.ToList();
                }
            }
        }

        /// <summary>
        /// A new token for the user, or null when the name or the password is wrong.
        /// </summary>
        public string Login(string userName, string password)
        {
            var user = Find(userName);
            // Stored passwords must hold Hash output, because the typed password is hashed before
            // it is compared.
            if (user == null || user.Password != Hash(password))
            {
                return null;
            }
            // The "N" format gives 32 hex digits without hyphens.
            var token = Guid.NewGuid().ToString("N");
            _sessions[token] = new Session { UserName = user.Name, LastAccess = DateTime.Now };
            return token;
        }

        public void Logout(string token)
        {
            if (!string.IsNullOrEmpty(token))
            {
                _sessions.TryRemove(token, out _);
            }
        }

        /// <summary>
        /// The user of a token that is known and not timed out (each check renews it); else null.
        /// </summary>
        public GatewayUser GetUser(string token)
        {
            if (string.IsNullOrEmpty(token) || !_sessions.TryGetValue(token, out var session))
            {
                return null;
            }
            // Sliding expiry, e.g. with a 30-minute timeout and a last access at 10:00, a check at
            // 10:20 renews the session to 10:20, while a check at 10:31 removes it and returns
            // null.
            if (DateTime.Now - session.LastAccess > _tokenTimeout)
            {
                _sessions.TryRemove(token, out _);
                return null;
            }
            session.LastAccess = DateTime.Now;
            var user = Find(session.UserName);
            if (user == null)
            {
                // The session of a deleted user is dropped on its next check.
                _sessions.TryRemove(token, out _);
            }
            return user;
        }

        public static bool HasPermission(GatewayUser user, string permission)
        {
            // A null permission admits any user who is not null, and an administrator passes every
            // check. Other users need the exact string in Permissions; a null list means no
            // permissions.
            return user != null && (permission == null || user.UserLevel == Administrator || user.Permissions?.Contains(permission) == true);
        }

        public GatewayUser Find(string userName)
        {
            lock (_syncRoot)
            {
                // This is the first match with a case-sensitive ordinal comparison, so "Admin"
                // does not find "admin".
                return _users.FirstOrDefault(u => u.Name == userName);
            }
        }

        /// <summary>
        /// Runs the change on the user list and saves it; the change returns its error text or null.
        /// </summary>
        public string Change(Func<List<GatewayUser>, string> change)
        {
            lock (_syncRoot)
            {
                // The delegate mutates the live list under the lock. On error nothing is saved,
                // but edits already made stay in memory.
                var error = change(_users);
                if (error == null)
                {
                    new JsonRepository(UsersFile, _users).Save();
                    var names = new HashSet<string>(_users.Select(u => u.Name));
                    // The matching sessions are snapshotted with ToList before any are removed.
                    foreach (var session in _sessions.Where(s => !names.Contains(s.Value.UserName)).ToList())
                    {
                        _sessions.TryRemove(session.Key, out _);
                    }
                }
                return error;
            }
        }

        public static string Hash(string password)
        {
            // Login and the default admin both pass through here, so changing the hashing
            // invalidates all stored passwords.
            return SafetyUtil.MD5(password, Encoding.UTF8);
        }

        private class Session
        {
            public string UserName { get; set; }

            public DateTime LastAccess { get; set; }
        }
    }
}
