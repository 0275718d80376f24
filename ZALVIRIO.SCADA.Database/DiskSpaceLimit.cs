/*
 * Disk-space checks: two percentage thresholds, plus the action taken at the ceiling. That action
 * defaults to DeleteOldData, the enum's first member.
 */
namespace ZALVIRIO.SCADA.Database.DiskSpaceLimit
{
    /// <summary>
    /// 磁盘空间达到上限时的处理
    /// </summary>
    public enum DataStorageMode
    {
        DeleteOldData,
        PauseStorage
    }

    /// <summary>
    /// 磁盘空间限制：报警与上限百分比
    /// </summary>
    public class DiskSpaceLimitConfig
    {
        public int WarnPercent { get; set; }

        public int CeilingPercent { get; set; }

        public DataStorageMode StorageMode { get; set; }
    }
}
