using System;
using System.Text.RegularExpressions;

namespace ZALVIRIO.SCADA.InfluxDB.Entities
{
    /// <summary>
    /// 保留策略：名称与数据保留时长（如 48h、48h0m0s；0s 或 INF 为永久）
    /// </summary>
    public class RetentionPolicy
    {
        public string Name { get; set; }

        public string Duration { get; set; }

        /// <summary>
        /// Whole hours of a duration such as "48h0m0s", "2d" or "1w"; 0 for an endless one.
        /// </summary>
        public static int ConvertDurationToHours(string duration)
        {
            double hours = 0;
            foreach (Match part in Regex.Matches(duration ?? "", @"(\d+)(w|d|h|m|s)"))
            {
                double value = double.Parse(part.Groups[1].Value);
                switch (part.Groups[2].Value)
                {
                    case "w": hours += value * 168; break;
                    case "d": hours += value * 24; break;
                    case "h": hours += value; break;
                    case "m": hours += value / 60; break;
                    case "s": hours += value / 3600; break;
                }
            }
            return (int)hours;
        }

        /// <summary>
        /// The shard group length the database chooses for a policy of that many hours: 1h below
        /// two days, 1d up to six months, else (and for an endless policy, 0) 7d.
        /// </summary>
        public static string GetShardGroupDuration(int hours)
        {
            if (hours <= 0 || hours > 180 * 24)
                return "168h";
            return hours < 48 ? "1h" : "24h";
        }
    }
}
