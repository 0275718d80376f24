/*
 * Sends aggregation rules whose source database is InfluxDB to that database as continuous queries
 * through InfluxDbClient.CreateOrUpdateQueryRule; rules on other databases are ignored here. The
 * constructor only stores the retention policy and aggregation dictionaries, while
 * CreateAggregation works on the dictionary passed to it, not on DataAggregations.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.HDA.Model;
using ZALVIRIO.SCADA.InfluxDB;
using ZALVIRIO.SCADA.InfluxDB.Entities;

namespace ZALVIRIO.SCADA.HDA.Manager
{
    /// <summary>
    /// 保存聚合配置后建立聚合：源库为 InfluxDB 的规则建成（替换）连续查询；
    /// 关系数据库的规则由运行中的 HDAServer 按间隔执行
    /// </summary>
    public class AggregationsWorker
    {
        public AggregationsWorker(Dictionary<string, RPConfig> rpConfigs, Dictionary<string, DataAggregation> dataAggregations)
        {
            RPConfigs = rpConfigs;
            DataAggregations = dataAggregations;
        }

        public Dictionary<string, RPConfig> RPConfigs { get; }

        public Dictionary<string, DataAggregation> DataAggregations { get; }

        /// <summary>
        /// Rules without aggregate functions are skipped; a refused one is logged.
        /// </summary>
        public void CreateAggregation(Dictionary<string, DataAggregation> dataAggregations)
        {
            foreach (var aggregation in dataAggregations.Values)
            {
                var rule = aggregation.QueryRuleConfig;
                // The pattern binds config only for an InfluxDB source; a null rule, another
                // source type or empty AggregateFuns all skip the rule.
                if (!(rule?.SrcDbConfig?.Config is InfluxDbConnectionConfig config) || string.IsNullOrEmpty(rule.AggregateFuns))
                {
                    continue;
                }
                // A failure, whether returned with an error text or thrown, is logged for that
                // rule and the loop moves on to the next one.
                try
                {
                    if (!new InfluxDbClient(config).CreateOrUpdateQueryRule(rule, out string error))
                    {
                        Logger.Warn("聚合 " + aggregation.Name + " 建立失败：" + error);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn("聚合 " + aggregation.Name + " 建立失败：" + ex.Message);
                }
            }
        }
    }
}
