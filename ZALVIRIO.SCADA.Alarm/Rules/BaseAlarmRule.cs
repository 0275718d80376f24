using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Alarm.Rules
{
    /// <summary>
    /// Base of the alarm rules: a named set of alarm items, named after its kind by default.
    /// </summary>
    [Serializable]
    public abstract class BaseAlarmRule : BaseObjCollection<IAlarmRuleItem>, IAlarmRule
    {
        private ObjectCollection<IAlarmRule, IAlarmRuleItem> _childRules;

        /// <summary>
        /// Named after the class without "Rule", e.g. "AnalogLimit".
        /// </summary>
        protected BaseAlarmRule()
        {
            Name = GetType().Name.Substring(0, GetType().Name.Length - "Rule".Length);
        }

        public ObjectCollection<IAlarmRule, IAlarmRuleItem> ChildRules
        {
            get => _childRules ?? (_childRules = new ObjectCollection<IAlarmRule, IAlarmRuleItem>(this));
            set => _childRules = value;
        }

        [JsonIgnore]
        public abstract AlarmRuleType AlarmRuleType { get; }

        /// <summary>
        /// Disabled items are not started; Stop reaches every item.
        /// </summary>
        public virtual void Start()
        {
            foreach (IAlarmRuleItem item in ChildRules)
            {
                if (item.Enable)
                {
                    item.Start();
                }
            }
        }

        public virtual void Stop()
        {
            foreach (IAlarmRuleItem item in ChildRules)
            {
                item.Stop();
            }
        }

        public override IAlarmRuleItem this[string name] => ChildRules[name];

        public override List<string> GetKeys()
        {
            return ChildRules.Keys;
        }

        public override List<IAlarmRuleItem> GetValues()
        {
            return ChildRules.Values;
        }

        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            return ChildRules[name] == null;
        }
    }

    /// <summary>
    /// 越限报警: an item stays raised until the value is back past its limit by DeadBand.
    /// </summary>
    public class AnalogLimitRule : BaseAlarmRule
    {
        [JsonIgnore]
        public override AlarmRuleType AlarmRuleType => AlarmRuleType.AnalogLimit;

        public double DeadBand { get; set; }

        public int DelayInterval { get; set; }
    }

    /// <summary>
    /// 偏差报警: an item stays raised until the value is back inside its band by DeadBand.
    /// </summary>
    public class AnalogDeviationRule : BaseAlarmRule
    {
        [JsonIgnore]
        public override AlarmRuleType AlarmRuleType => AlarmRuleType.AnalogDeviation;

        public double DeadBand { get; set; }

        public int DelayInterval { get; set; }
    }

    /// <summary>
    /// 定值报警: each item compares the value with its limit.
    /// </summary>
    public class AnalogConditionRule : BaseAlarmRule
    {
        [JsonIgnore]
        public override AlarmRuleType AlarmRuleType => AlarmRuleType.AnalogCondition;
    }

    /// <summary>
    /// 变化率报警: a rising item and a falling item, in that order.
    /// </summary>
    public class AnalogRateRule : BaseAlarmRule
    {
        [JsonIgnore]
        public override AlarmRuleType AlarmRuleType => AlarmRuleType.AnalogRate;
    }

    /// <summary>
    /// 开关量报警: the items "On", "Off" and "BoolChanged".
    /// </summary>
    public class DigitalPresetRule : BaseAlarmRule
    {
        [JsonIgnore]
        public override AlarmRuleType AlarmRuleType => AlarmRuleType.DigitalPreset;
    }

    /// <summary>
    /// 字符串定值报警
    /// </summary>
    public class StringPresetRule : BaseAlarmRule
    {
        [JsonIgnore]
        public override AlarmRuleType AlarmRuleType => AlarmRuleType.StringPreset;
    }

    /// <summary>
    /// 字符串值改变报警
    /// </summary>
    public class StringChangedRule : BaseAlarmRule
    {
        [JsonIgnore]
        public override AlarmRuleType AlarmRuleType => AlarmRuleType.StringChanged;
    }
}
