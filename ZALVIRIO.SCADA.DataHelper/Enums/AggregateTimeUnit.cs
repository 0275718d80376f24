/*
 * Time units for aggregation durations, from nanoseconds up to days.
 */
namespace ZALVIRIO.SCADA.DataHelper
{
    /// <summary>
    /// 聚合时间单位（时长写作数值加单位，如 5m）
    /// </summary>
    public enum AggregateTimeUnit : byte
    {
        ns,
        ms,
        s,
        m,
        h,
        d
    }
}
