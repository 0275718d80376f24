/*
 * Plain data holder for one module's history source: its name, its database config, and tag
 * settings keyed by full name; TagSettings starts empty rather than null.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Database;

namespace ZALVIRIO.SCADA.HDA.Common
{
    /// <summary>
    /// 一个模块登记的历史数据源：数据库配置，以及按变量全名的归档（分发）设置。
    /// 变量的记录写到以模块名命名的表（测量）中
    /// </summary>
    public class DataSource
    {
        public string ModuleName { get; set; }

        public DatabaseConfig DatabaseConfig { get; set; }

        public Dictionary<string, DispatcherSetting> TagSettings { get; set; } = new Dictionary<string, DispatcherSetting>();
    }
}
