/*
 * Chooses which concrete log entry to create from the classType text of incoming JSON, and returns
 * an empty instance that the caller fills afterwards.
 */
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Repository;
using Newtonsoft.Json.Linq;
using System;

namespace ZALVIRIO.SCADA.Log.Entry
{
    public class LogEntryJsonConverter : BaseJsonConverter<BaseLogEntry>
    {
        public override BaseLogEntry CreateObject(JObject jObject, Type objectType)//对象继承，状态实现
        {
            // The key lookup is case-sensitive, and a missing key gives null, so ToString then
            // throws.
            var id = jObject.GetValue("classType").ToString();
            // The checks run in order on substrings, so a NormalLog ClassType such as
            // ZALVIRIO.SCADA.Log.Entry.NormalLog followed by a comma and the module name matches
            // here.
            if (id.Contains("NormalLog"))
            {
                return new NormalLog();
            }
            if (id.Contains("OperationLogEntry"))
            {
                return new OperationLogEntry();
            }
            if (id.Contains("PerformancesLogEntry"))
            {
                return new PerformancesLogEntry();
            }
            if (id.Contains("ProgramLogEntry"))
            {
                return new ProgramLogEntry();
            }
            if (id.Contains("UserLogEntry"))
            {
                return new UserLogEntry();
            }
            return base.CreateObject(jObject, objectType);
        }
    }
}
