using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using HMIServer.Models.User;

namespace HMIServer.Servers
{
    /// <summary>
    /// Loads and saves the global user list and owns one TokenManager per service instance.
    /// </summary>
    public class UserService
    {
        private readonly DirectoryProvider _directoryProvider;

        private readonly Helpers.FileHelper _fileHelper;

        internal const string SysAdmin = "SysAdmin";

        private const string SysAdminPwd = "21232f297a57a5a743894a0e4a801fc3";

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
            // With no user file, or a file holding JSON null, the list is only the built-in
            // SysAdmin account. It is not written to disk here.
            if (list == null)
            {
                list = new List<UserInfo>();
                list.Add(new UserInfo
                {
                    UserName = SysAdmin,
                    Password = SysAdminPwd,
                    Level = UserLevel.SysAdmin,
                    Description = "系统管理员"
                });
            }
            // An empty name or SysAdmin gets every user.
            if (string.IsNullOrEmpty(userName) || userName == SysAdmin)
            {
                return list;
            }
            // Any other user gets their own entry first, then only users whose Level is greater
            // than theirs.
            var userList = new List<UserInfo>();
            var user = list.Find(o => o.UserName == userName);
            userList.Add(user);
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
            var globalUserPath = _directoryProvider.GetGlobalUserPath();
            // Creates the parent directory so the first save succeeds.
            Directory.CreateDirectory(Path.GetDirectoryName(globalUserPath));
            var json = JsonSerializer.Serialize(userList);
            await File.WriteAllTextAsync(globalUserPath, json);
        }
    }
}
