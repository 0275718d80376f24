using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.Log.WebAPI.Models
{
    /// <summary>
    /// 日志查询条件: entries of one type in a time range; each list, when not empty, keeps the
    /// entries that match any of its values.
    /// </summary>
    public class LogQueryModel
    {
        /// <summary>
        /// Entry class name, for example NormalLog.
        /// </summary>
        public string LogType { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Level names: trace, debug, info, warn, error, fatal.
        /// </summary>
        public List<string> Levels { get; set; }
        public List<string> Srcs { get; set; }
        public List<string> Lbls { get; set; }

        /// <summary>
        /// Regular expressions matched against the description.
        /// </summary>
        public List<string> Tags { get; set; }
        public bool IsDesc { get; set; }
    }
}
