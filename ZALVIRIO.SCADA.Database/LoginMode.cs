using System.ComponentModel;

namespace ZALVIRIO.SCADA.Database
{
    /// <summary>
    /// 数据库登录方式
    /// </summary>
    public enum LoginMode
    {
        /// <summary>
        /// Windows身份验证（集成安全）
        /// </summary>
        [Description("Windows身份验证")]
        Windows,

        /// <summary>
        /// 用户名和密码登录
        /// </summary>
        [Description("用户名密码验证")]
        Admin
    }
}
