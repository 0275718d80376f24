namespace APIProxy.Abstractions.Models.History
{
    using System;
    using System.Collections.Generic;
    /// <summary>
    /// 分段查询对象
    /// </summary>
    public class QueryByInterval
    {
        /// <summary>
        /// 查询报警消息
        /// </summary>
        public List<string> Topics { get; set; }

        /// <summary>
        /// 起始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 聚合方式
        /// </summary>
        public int Aggregate { get; set; }

        /// <summary>
        /// 时间间隔
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// 时间单位
        /// </summary>
        public int TimeUnit { get; set; }

        /// <summary>
        /// 最大查询个数
        /// </summary>
        public int MaxCount { get; set; }

        /// <summary>
        /// 是否按时间递减
        /// </summary>
        public bool IsDesc { get; set; } 
    }
}
