/*
 * Defines the fields every log entry carries, with attributes deciding which ones reach the
 * database table and which are kept out of JSON. The JsonConverter attribute sends deserialization
 * through LogEntryJsonConverter, which reads the classType value to pick the concrete subclass.
 */
using System;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.DataHelper.Entities;
using ZALVIRIO.SCADA.SqlSugar;

namespace ZALVIRIO.SCADA.Log.Entry
{
    [JsonConverter(typeof(LogEntryJsonConverter))]
    public abstract class BaseLogEntry
    {
        public string Name { get; set; }
        [DbColumn(IsIgnore = true)]
        public abstract string ClassType { get; set; }
        [DbColumn(IsIgnore = true)]
        [JsonIgnore]
        public ObjectStatus ObjectState { get; set; }
        [DbColumn(IsIgnore = true)]
        [JsonIgnore]
        public IBaseObject Parent { get; set; }
        /// <summary>
        /// RecordLogService.AppendLog parses this case-insensitively as a LogLevel name, so text
        /// that names no member makes that call throw.
        /// </summary>
        [SugarColumn(IsNullable = false)]
        [DbColumn(IsIndex = true)]
        public string Level { get; set; }
        [DbColumn(IsIgnore = true)]
        [JsonIgnore]
        public bool DisableRegister { get; set; }

        [SugarColumn(IsNullable = false)]
        [DbColumn(IsPrimaryKey = true)]
        public DateTime TimeStamp { get; set; }
        public string Description { get; set; }
        [DbColumn(IsIndex = true)]
        public string Source { get; set; }

        [SugarColumn(IsNullable = false)]
        [DbColumn(IsIndex = true)]
        public int ErrorCode { get; set; }
        [DbColumn(IsIndex = true)]
        public string Label { get; set; }

        /// <summary>
        /// 获取设置日志记录的机器/线程名[可选项]
        /// </summary>
        [DbColumn(IsIndex = true)]
        public string Thread { get; set; }
        /// <summary>
        /// 获取设置日志记录的ProcessId[可选项]
        /// </summary>
        [DbColumn(IsIndex = true)]
        public string PID { get; set; }
    }
}
