/*
 * One aggregation rule from a source database to a destination database, held as plain settable
 * data. It carries both database configs and names, the measurement and retention names, three
 * intervals, fill handling, and the aggregation and grouping items.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.DataHelper.Enums;

namespace ZALVIRIO.SCADA.Database
{
    /// <summary>
    /// 聚合规则（连续查询）：从源库的源表按时间间隔分组聚合，写入目标库的目标表。
    /// 每 EveryInterval 执行一次、覆盖最近 ForInterval（Resample 时），否则每个分组间隔执行一次、覆盖一个间隔
    /// </summary>
    public class QueryRuleConfig
    {
        public string Name { get; set; }

        public DatabaseConfig SrcDbConfig { get; set; }

        public DatabaseConfig DesDbConfig { get; set; }

        public string SrcDbName { get; set; }

        public string DesDbName { get; set; }

        public string SourceMearsuremnt { get; set; }

        public string DestinationMearsuremnt { get; set; }

        public string SourceRetentionPolicyName { get; set; }

        /// <summary>
        /// 目标保留策略
        /// </summary>
        public string RetentionPolicyName { get; set; }

        /// <summary>
        /// All three intervals start as new Interval objects with Duration 0, so none is null after
        /// construction.
        /// </summary>
        public Interval GroupInterval { get; set; } = new Interval();

        public Interval EveryInterval { get; set; } = new Interval();

        public Interval ForInterval { get; set; } = new Interval();

        public bool Resample { get; set; }

        /// <summary>
        /// Stays at FillType's zero value unless it is set.
        /// </summary>
        public FillType FillType { get; set; }

        /// <summary>
        /// 聚合函数文本，如 mean(Value) as "Value_mean"
        /// </summary>
        public string AggregateFuns { get; set; }

        /// <summary>
        /// Starts empty, not null, so callers can add items straight away.
        /// </summary>
        public List<AggregationStuff> AggregationStuffs { get; set; } = new List<AggregationStuff>();

        /// <summary>
        /// 分组字段，逗号分隔
        /// </summary>
        public string Tags { get; set; }

        /// <summary>
        /// 分组字段，各带双引号
        /// </summary>
        public List<string> Tagslist { get; set; } = new List<string>();

        /// <summary>
        /// Also starts empty; it is kept apart from Tags and Tagslist, which hold the grouping
        /// fields as text.
        /// </summary>
        public List<AggregationStuff> GroupStuffs { get; set; } = new List<AggregationStuff>();
    }
}
