namespace ZALVIRIO.SCADA.Common.Constant
{
    /// <summary>
    /// 用户等级
    /// </summary>
    public enum Level
    {
        /// <summary>
        /// 超级用户：拥有系统中所有权限
        /// </summary>
        sysadmin = 0,

        ordinaryman = 1,

        admin = 2
    }
}
