using Newtonsoft.Json;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Alarm.Interface
{
    /// <summary>
    /// A rule of a template; rebuilt from its ClassType by AlarmRuleJsonConverter.
    /// </summary>
    [JsonConverter(typeof(AlarmRuleJsonConverter))]
    public interface IAlarmRule : IObjCollection
    {
        [JsonIgnore]
        AlarmRuleType AlarmRuleType { get; }

        ObjectCollection<IAlarmRule, IAlarmRuleItem> ChildRules { get; set; }

        void Start();

        void Stop();
    }

    /// <summary>
    /// One alarm of a rule; rebuilt from its ClassType by AlarmRuleItemJsonConverter.
    /// </summary>
    [JsonConverter(typeof(AlarmRuleItemJsonConverter))]
    public interface IAlarmRuleItem : IBaseObject
    {
        bool Enable { get; set; }

        bool IsSysRule { get; set; }

        object LimitValue { get; set; }

        string AlarmContent { get; set; }

        AlarmLevel AlarmLevel { get; set; }

        void Start();

        void Stop();

        /// <summary>
        /// True while the value meets the item's alarm; the alarm item keeps the state between
        /// values.
        /// </summary>
        bool Check(object value, AlarmItem alarm);
    }

    /// <summary>
    /// 报警项
    /// </summary>
    public interface IAlarm : IBaseObject
    {
        string TagPath { get; set; }
    }
}
