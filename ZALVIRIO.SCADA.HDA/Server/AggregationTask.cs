/*
 * Runs one aggregation rule between relational databases on a timer: each tick reads aggregated
 * rows from the source store and replaces the same time range in the destination store. Nothing
 * runs until Start, and Dispose stops the timer.
 */
using System;
using System.Threading;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;

namespace ZALVIRIO.SCADA.HDA.Server
{
    /// <summary>
    /// 在关系数据库上执行一条聚合规则：每个执行间隔（Resample 时为 EveryInterval，否则为分组间隔）
    /// 重新聚合最近的查询范围（Resample 时为 ForInterval，否则为一个分组间隔，起点按分组间隔取整），
    /// 替换目标表中该范围的行
    /// </summary>
    public class AggregationTask : IDisposable
    {
        private readonly QueryRuleConfig _rule;
        private readonly SqlHistoryStore _source;
        private readonly SqlHistoryStore _destination;
        private Timer _timer;

        public AggregationTask(QueryRuleConfig rule)
        {
            _rule = rule;
            _source = new SqlHistoryStore(rule.SrcDbConfig.Config);
            _destination = new SqlHistoryStore(rule.DesDbConfig.Config);
        }

        public void Start()
        {
            TimeSpan group = _rule.GroupInterval.ToTimeSpan();
            // Without a positive group interval no timer is made and the rule never runs; Dispose
            // still works, since the timer stays null.
            if (group <= TimeSpan.Zero)
            {
                Logger.Warn("HDA 聚合 " + _rule.Name + " 没有分组间隔，不执行");
                return;
            }
            TimeSpan every = _rule.Resample && _rule.EveryInterval.ToTimeSpan() > TimeSpan.Zero ? _rule.EveryInterval.ToTimeSpan() : group;
            // The first run comes one full period after Start, not at once.
            _timer = new Timer(_ => Run(), null, every, every);
        }

        private void Run()
        {
            // The lock keeps timer callbacks from overlapping when a run takes longer than the
            // period.
            lock (this)
            {
                try
                {
                    long group = (long)_rule.GroupInterval.ToTimeSpan().TotalMilliseconds;
                    long span = _rule.Resample && _rule.ForInterval.ToTimeSpan() > TimeSpan.Zero ? (long)_rule.ForInterval.ToTimeSpan().TotalMilliseconds : group;
                    long to = HistoryStore.ToUnixMs(DateTime.Now);
                    // The start is rounded down to a group boundary in Unix milliseconds: a 60000
                    // ms group with to - span = 1000500 gives from = 960000, so a run can cover up
                    // to one group more than span.
                    long from = (to - span) - (to - span) % group;
                    _destination.Replace(_rule, _source.Aggregate(_rule, from, to), from, to);
                }
                catch (Exception ex)
                {
                    Logger.Warn("HDA 聚合 " + _rule.Name + " 失败：" + ex.Message);
                }
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
