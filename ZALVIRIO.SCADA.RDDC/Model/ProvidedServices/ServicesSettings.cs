/*
 * Holds what the local node offers as primary: the default-primary flag, whether two primaries may
 * serve, the names of the redundant modules, and clock sync, which is off by default with a
 * one-minute cycle.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.RDDC.Model.ProvidedServices
{
    /// <summary>
    /// 冗余服务：本机作为主机提供的模块和时钟同步
    /// </summary>
    public class ServicesSettings
    {
        /// <summary>
        /// 本工程默认为主机
        /// </summary>
        public bool DefaultPrimary { get; set; }

        public bool CanTwoPrimaryServices { get; set; }

        /// <summary>
        /// 提供冗余的模块名
        /// </summary>
        public List<string> Services { get; set; } = new List<string>();

        public ClockSyncSettings ClockSync { get; set; } = new ClockSyncSettings();
    }

    /// <summary>
    /// 时钟同步，周期以分钟计
    /// </summary>
    public class ClockSyncSettings
    {
        public bool Enabled { get; set; }

        public int SyncCycleTime { get; set; } = 1;
    }
}
