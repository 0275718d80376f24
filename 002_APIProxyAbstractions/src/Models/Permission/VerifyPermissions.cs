namespace APIProxy.Abstractions.Models.Permission
{
    using System.Collections.Generic;

    /// <summary>
    /// 检验权限列表对象
    /// </summary>
    public class VerifyPermissions
    {
        /// <summary>
        /// 检验权限列表
        /// </summary>
        public List<string> Permissions { get; set; }

        /// <summary>
        /// 用户登录凭据
        /// </summary>
        public string Token { get; set; }
    }
}
