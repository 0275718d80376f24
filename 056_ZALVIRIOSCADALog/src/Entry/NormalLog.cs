/*
 * Concrete entry for log4j events decoded in RecordLogService.DecodeEntry, stored in its own
 * NormalLog table.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.DataHelper.Entities;
using ZALVIRIO.SCADA.SqlSugar;

namespace ZALVIRIO.SCADA.Log.Entry
{

    [SugarTable("NormalLog")]
    [DbTable("NormalLog")]
    public class NormalLog : BaseLogEntry
    {
        /// <summary>
        /// Always reports the full type name plus the assembly's module name and discards any value
        /// set, so deserialized text cannot change it.
        /// </summary>
        public override string ClassType
        {
            get => typeof(NormalLog).FullName + "," + typeof(NormalLog).Assembly.ManifestModule.Name;
            set
            {
            }
        }
        [DbColumn(IsIndex = true)]
        public string System { get; set; }
        /// <summary>
        /// Kept out of both table mappings but still serialized to JSON for the WebSocket pushes.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        [DbColumn(IsIgnore = true)]
        public Dictionary<string, object> MetaData { get; set; }
        [DbColumn(IsIndex = true)]
        public string Class { get; set; }
        [DbColumn(IsIndex = true)]
        public string MethodName { get; set; }
        public string CallStack { get; set; }

    }
}
