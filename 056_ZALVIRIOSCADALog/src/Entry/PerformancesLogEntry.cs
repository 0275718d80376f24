/*
 * Performance log record mapped to the PerformancesLog table, adding no fields of its own.
 */
using ZALVIRIO.SCADA.DataHelper.Entities;
using ZALVIRIO.SCADA.SqlSugar;

namespace ZALVIRIO.SCADA.Log.Entry
{
    /// <summary>
    /// 性能日志
    /// </summary>
    [SugarTable("PerformancesLog")]
    public class PerformancesLogEntry : BaseLogEntry
    {
        /// <summary>
        /// The setter ignores assignments, so the name stays fixed.
        /// </summary>
        public override string ClassType { get { return typeof(PerformancesLogEntry).FullName + "," + typeof(PerformancesLogEntry).Assembly.ManifestModule.Name; } set { } }


    }

}
