/*
 * Keeps the user list in one JSON file and hashes passwords for it. GetUserList reads that file,
 * falling back to a single default SysAdmin entry that is not saved. For a named user other than
 * SysAdmin, it trims the list by level. SaveUserList hashes any plain passwords and writes the
 * whole list back. VerifyPassword re-derives a stored hash to compare it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using HMIServer.Models.User;

namespace HMIServer.Servers
{
    public class UserService
    {
        private readonly DirectoryProvider _directoryProvider;

        private readonly Helpers.FileHelper _fileHelper;

        internal const string SysAdmin = "SysAdmin";

        /// <summary>
        /// Fed through HashPassword for the default entry, so this exact string is what
        /// VerifyPassword must receive for SysAdmin.
        /// </summary>
        private const string SysAdminPwd = "21232f297a57a5a743894a0e4a801fc3";

        internal const string PasswordHashPrefix = "PBKDF2$";

        private const int PasswordHashIterations = 100000;

        public TokenManager TokenManager { get; set; }

        public UserService(DirectoryProvider directoryProvider, Helpers.FileHelper fileHelper)
        {
            _directoryProvider = directoryProvider;
            _fileHelper = fileHelper;
            TokenManager = new TokenManager();
        }

        public async Task<List<UserInfo>> GetUserList(string userName)
        {
            var globalUserPath = _directoryProvider.GetGlobalUserPath();
            List<UserInfo> list = null;
            if (File.Exists(globalUserPath))
            {
                var userText =  await File.ReadAllTextAsync(globalUserPath);
                list = JsonSerializer.Deserialize<List<UserInfo>>(userText);
            }
            // The list is null when the file is missing or holds JSON null; the fallback list
            // lives only in memory until SaveUserList writes it.
            if (list == null)
            {
                list = new List<UserInfo>();
                list.Add(new UserInfo
                {
                    UserName = SysAdmin,
                    Password = HashPassword(SysAdminPwd),
                    Level = UserLevel.SysAdmin,
                    Description = "系统管理员"
                });
            }
            // An empty name or SysAdmin gets every entry unfiltered.
            if (string.IsNullOrEmpty(userName) || userName == SysAdmin)
            {
                return list;
            }
            var userList = new List<UserInfo>();
            var user = list.Find(o => o.UserName == userName);
            userList.Add(user);
            // The caller comes first, then only entries whose Level is greater than the caller's;
            // the caller is not added twice because its own Level is never greater than itself.
            foreach (var u in list)
            {
                if (u.Level > user.Level)
                {
                    userList.Add(u);
                }
            }
            return userList;
        }

        public async Task SaveUserList(List<UserInfo> userList)
        {
            foreach (var user in userList)
            {
                // The prefix check stops an already hashed password from being hashed again on
                // each save; the change is made on the caller's own UserInfo objects.
                if (user.Password != null && !user.Password.StartsWith(PasswordHashPrefix))
                {
                    user.Password = HashPassword(user.Password);
                }
            }
            var globalUserPath = _directoryProvider.GetGlobalUserPath();
            Directory.CreateDirectory(Path.GetDirectoryName(globalUserPath));
            var json = JsonSerializer.Serialize(userList);
            await File.WriteAllTextAsync(globalUserPath, json);
        }

        internal static string HashPassword(string password)
        {
            // A fresh 16-byte salt on each call gives the same password a different stored string
            // each time; the output is 32 bytes.
            var salt = RandomNumberGenerator.GetBytes(16);
            var hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, PasswordHashIterations, HashAlgorithmName.SHA256, 32);
            return PasswordHashPrefix + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Checks a password against its stored form; one that an older user file keeps unhashed is compared as it is
        /// </summary>
        public static bool VerifyPassword(string stored, string password)
        {
            if (stored == null || password == null)
            {
                // Two nulls match; one null alone does not.
                return stored == password;
            }
            if (!stored.StartsWith(PasswordHashPrefix))
            {
                // Byte comparison of equal-length inputs takes the same time wherever they first
                // differ.
                return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(stored), Encoding.UTF8.GetBytes(password));
            }
            // Base64 holds no '$', so the split yields "PBKDF2", the salt and the hash; the
            // derived length follows the stored hash.
            var parts = stored.Split('$');
            var hash = Convert.FromBase64String(parts[2]);
            var actual = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), Convert.FromBase64String(parts[1]), PasswordHashIterations, HashAlgorithmName.SHA256, hash.Length);
            return CryptographicOperations.FixedTimeEquals(hash, actual);
        }
    }
}
