/*
 * Model classes of the data aggregation configuration. The source holds the aggregation rules and
 * retention policies in collections created with the source passed in, beside default source and
 * destination database settings. Each DataAggregation starts with an empty QueryRuleConfig, so its
 * rule is only null if something assigns null.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Database;

namespace ZALVIRIO.SCADA.HDA.Model
{
    /// <summary>
    /// 数据聚合：聚合规则及其源库、目标库与保留策略
    /// </summary>
    public class DataAggregationSource : BaseObject
    {
        public DataAggregationSource()
        {
            DataAggregations = new ObjectCollection<DataAggregationSource, DataAggregation>(this);
            RetentionPolicyConfigs = new ObjectCollection<DataAggregationSource, RPConfig>(this);
        }

        public ObjectCollection<DataAggregationSource, DataAggregation> DataAggregations { get; set; }

        public ObjectCollection<DataAggregationSource, RPConfig> RetentionPolicyConfigs { get; set; }

        public DatabaseConfig SourceConfig { get; set; }

        public DatabaseConfig DestinationConfig { get; set; }
    }

    /// <summary>
    /// 一条聚合：名称、描述与聚合规则
    /// </summary>
    public class DataAggregation : BaseObject
    {
        /// <summary>
        /// HDAServer and AggregationsWorker still null-check this before reading it, since a loaded
        /// file may hold null.
        /// </summary>
        public QueryRuleConfig QueryRuleConfig { get; set; } = new QueryRuleConfig();
    }

    /// <summary>
    /// 目标库的保留策略
    /// </summary>
    public class RPConfig : BaseObject
    {
    }

    /// <summary>
    /// 保留策略配置
    /// </summary>
    public class RetentionPolicyConfig
    {
    }
}
