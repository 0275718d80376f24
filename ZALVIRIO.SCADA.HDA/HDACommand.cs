using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Attributes;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.DataHelper;
using ZALVIRIO.SCADA.HDA.Server;

namespace ZALVIRIO.SCADA.HDA
{
    /// <summary>
    /// 历史数据模块的命令对象：HMI 的历史曲线按间隔查询变量的记录
    /// </summary>
    public class HDACommand : BaseObject, IBaseCommand
    {
        private readonly HDAServer _server;

        public HDACommand(HDAServer server)
        {
            _server = server;
            Name = "HDACommand";
        }

        /// <summary>
        /// Per topic (tag full name) the points of the source that records it, in [startTime,
        /// endTime), one an interval of interval timeUnits (AggregateTimeUnit) aggregated by
        /// aggregate (AggregationMethod); at most maxCount (when above 0), newest first when isDesc.
        /// A topic no source records gives no points.
        /// </summary>
        [API]
        public Dictionary<string, List<HistoryPoint>> QueryByInterval(List<string> topics, DateTime startTime, DateTime endTime, int aggregate, int interval, int timeUnit, int maxCount, bool isDesc)
        {
            var span = new Interval { Duration = interval, AggregateTimeUnit = (AggregateTimeUnit)timeUnit };
            var result = new Dictionary<string, List<HistoryPoint>>();
            foreach (var topic in topics ?? new List<string>())
            {
                var source = _server.HDAConfig?.DataSources.FirstOrDefault(s => s.TagSettings.ContainsKey(topic));
                var points = source == null ? new List<HistoryPoint>()
                    : HistoryStore.Create(source.DatabaseConfig)?.Query(source.ModuleName, topic, (AggregationMethod)aggregate, span, startTime, endTime) ?? new List<HistoryPoint>();
                if (isDesc)
                    points.Reverse();
                result[topic] = maxCount > 0 ? points.Take(maxCount).ToList() : points;
            }
            return result;
        }
    }
}
