namespace APIProxy.Abstractions.Models.Permission
{
    /// <summary>
    /// 用户凭据对象
    /// </summary>
    public class UserToken
    {
        /// <summary>
        /// 用户凭据
        /// </summary>
        public string Token { get; set; }
    }
}
