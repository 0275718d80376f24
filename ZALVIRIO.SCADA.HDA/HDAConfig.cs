/*
 * Root of the history module's configuration file: the data sources each module registered, the
 * aggregation rules and the extended-domain archive tree, the last two filled in by HDAServer.Load
 * when absent.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.HDA.ExtensionData;
using ZALVIRIO.SCADA.HDA.Model;

namespace ZALVIRIO.SCADA.HDA
{
    /// <summary>
    /// 历史数据模块配置：各模块登记的数据源、数据聚合与扩展域归档
    /// </summary>
    public class HDAConfig
    {
        public List<DataSource> DataSources { get; set; } = new List<DataSource>();

        public DataAggregationSource DataAggregationSource { get; set; }

        public ExtionItemGroup ExtionItemGroup { get; set; }
    }
}
