namespace APIProxy.Abstractions.Models.History
{
    using System;
    using System.Collections.Generic;
    /// <summary>
    /// 查询报警记录对象
    /// </summary>
    public class QueryAlarmRecord
    {
        /// <summary>
        /// 起始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 过滤条件
        /// </summary>
        public AlarmQueryFilter Filter { get; set; }

        /// <summary>
        /// 最大个数
        /// </summary>
        public int MaxCount { get; set; }

        /// <summary>
        /// 是否递减
        /// </summary>
        public bool IsDesc { get; set; }
    }

    /// <summary>
    /// 报警过滤对象
    /// </summary>
    public class AlarmQueryFilter
    {
        /// <summary>
        /// Numeric codes; values are passed through unchecked.
        /// </summary>
        public List<int> Status { get; set; }

        public List<int> Levels { get; set; }

        public List<int> RuleTypes { get; set; }
    }
}
