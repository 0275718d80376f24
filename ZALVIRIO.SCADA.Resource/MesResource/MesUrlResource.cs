namespace ZALVIRIO.SCADA.Resource.MesResource
{
    /// <summary>
    /// MES服务地址资源：工程对象表中按全名查找，EAP 用它的地址和账号访问 MES
    /// </summary>
    public class MesUrlResource : BaseMesResourceItem
    {
        /// <summary>
        /// MES服务地址
        /// </summary>
        public string MesServerUrl { get; set; }

        /// <summary>
        /// 登录用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 登录密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 过期时间
        /// </summary>
        public int ExpirationTime { get; set; } = 30;

        public MesUrlResource()
        {
            MesResourceType = MesResourceType.MesUrlResource;
        }
    }
}
