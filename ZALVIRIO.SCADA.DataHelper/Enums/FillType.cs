/*
 * Ways to fill aggregation intervals that have no data.
 */
namespace ZALVIRIO.SCADA.DataHelper.Enums
{
    /// <summary>
    /// 聚合时无数据区间的填充方式（fill(...)）
    /// </summary>
    public enum FillType
    {
        @null,
        none,
        previous,
        linear
    }
}
