namespace APIProxy.Abstractions.Models.Permission
{
    /// <summary>
    /// 用户登录请求对象
    /// </summary>
    public class Login
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Passwd { get; set; }
    }
}
