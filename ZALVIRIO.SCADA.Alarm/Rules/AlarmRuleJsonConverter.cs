/*
 * Picks the concrete class for a rule or rule item read from JSON by looking up its ClassType in
 * the namespace of a known class in this assembly. For example, ClassType "AnalogLimitRule"
 * resolves to ZALVIRIO.SCADA.Alarm.Rules.AnalogLimitRule. A name that is not found, a type that
 * does not implement the interface, or an abstract type falls back to the base converter's
 * CreateObject.
 */
using System;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.Alarm.Rules
{
    /// <summary>
    /// Creates the rule class that ClassType names.
    /// </summary>
    public class AlarmRuleJsonConverter : BaseJsonConverter<IAlarmRule>
    {
        public override IAlarmRule CreateObject(JObject jObject, Type objectType)
        {
            // Assembly.GetType returns null for an unknown name; that includes a missing
            // ClassType, which leaves only the namespace and a dot.
            var type = typeof(BaseAlarmRule).Assembly.GetType(typeof(BaseAlarmRule).Namespace + "." + jObject.GetValue("ClassType"));
            return type != null && typeof(IAlarmRule).IsAssignableFrom(type) && !type.IsAbstract ? (IAlarmRule)Activator.CreateInstance(type) : base.CreateObject(jObject, objectType);
        }
    }

    /// <summary>
    /// Creates the rule item class that ClassType names.
    /// </summary>
    public class AlarmRuleItemJsonConverter : BaseJsonConverter<IAlarmRuleItem>
    {
        public override IAlarmRuleItem CreateObject(JObject jObject, Type objectType)
        {
            // Items are looked up in DeviationRuleItem's namespace, Rules.RuleItems, so an item's
            // ClassType must name a class there.
            var type = typeof(DeviationRuleItem).Assembly.GetType(typeof(DeviationRuleItem).Namespace + "." + jObject.GetValue("ClassType"));
            return type != null && typeof(IAlarmRuleItem).IsAssignableFrom(type) && !type.IsAbstract ? (IAlarmRuleItem)Activator.CreateInstance(type) : base.CreateObject(jObject, objectType);
        }
    }
}
