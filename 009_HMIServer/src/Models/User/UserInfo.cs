using System.Text.Json.Serialization;

namespace HMIServer.Models.User
{
    /// <summary>
    /// 用户等级，值越小权限越高
    /// </summary>
    public enum UserLevel
    {
        SysAdmin,
        Admin,
        Operator,
        Guest
    }

    public class UserInfo
    {
        public string UserName { get; set; }
        public string Password { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public UserLevel Level { get; set; }

        public string Description { get; set; }
    }
}
