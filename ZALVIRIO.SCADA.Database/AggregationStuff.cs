/*
 * Aggregation settings for a rule: an enum of aggregation functions, and an item pairing a column
 * with a method name and a result alias.
 */
namespace ZALVIRIO.SCADA.Database
{
    /// <summary>
    /// 聚合方法
    /// </summary>
    public enum AggregationMethod
    {
        mean,
        max,
        min,
        sum,
        count
    }

    /// <summary>
    /// 聚合项：列、聚合方法（AggregationMethod 的名称）与结果别名；分组项只用列
    /// </summary>
    public class AggregationStuff
    {
        public string Name { get; set; }

        public string ColumnName { get; set; }

        /// <summary>
        /// Text, not the enum, e.g. "mean"; nothing here checks it against AggregationMethod.
        /// </summary>
        public string MethodName { get; set; }

        public string OtherName { get; set; }
    }
}
