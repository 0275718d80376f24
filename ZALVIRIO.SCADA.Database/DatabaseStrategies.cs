/*
 * A database's storage settings as plain properties. Only the disk-space limit gets a default
 * instance, so it is not null after construction.
 */
namespace ZALVIRIO.SCADA.Database
{
    /// <summary>
    /// 存储策略：保留策略名、过期时间、磁盘空间限制
    /// </summary>
    public class DatabaseStrategies
    {
        public string RpName { get; set; }

        public int ExpirationTime { get; set; }

        public DiskSpaceLimit.DiskSpaceLimitConfig DiskSpaceLimit { get; set; } = new DiskSpaceLimit.DiskSpaceLimitConfig();

        public bool AutoEnabled { get; set; }
    }
}
