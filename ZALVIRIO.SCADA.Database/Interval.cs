using System;
using ZALVIRIO.SCADA.DataHelper;

namespace ZALVIRIO.SCADA.Database
{
    /// <summary>
    /// 时间间隔：数值与单位
    /// </summary>
    public class Interval
    {
        public int Duration { get; set; }

        public AggregateTimeUnit AggregateTimeUnit { get; set; }

        /// <summary>
        /// The length as a time span; 0 when Duration is 0.
        /// </summary>
        public TimeSpan ToTimeSpan()
        {
            switch (AggregateTimeUnit)
            {
                case AggregateTimeUnit.ns: return TimeSpan.FromTicks(Duration / 100L);
                case AggregateTimeUnit.ms: return TimeSpan.FromMilliseconds(Duration);
                case AggregateTimeUnit.s: return TimeSpan.FromSeconds(Duration);
                case AggregateTimeUnit.m: return TimeSpan.FromMinutes(Duration);
                case AggregateTimeUnit.h: return TimeSpan.FromHours(Duration);
                default: return TimeSpan.FromDays(Duration);
            }
        }

        /// <summary>
        /// Written as a duration literal, e.g. "5m".
        /// </summary>
        public override string ToString()
        {
            return Duration + AggregateTimeUnit.ToString();
        }
    }
}
