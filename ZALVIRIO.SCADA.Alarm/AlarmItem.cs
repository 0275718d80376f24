using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Alarm.Conditions;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Alarm
{
    /// <summary>
    /// One alarmed tag: its value is checked against the rules of the linked template on every
    /// change; an item that starts to meet its alarm raises a record, one that stops meeting it
    /// recovers that record.
    /// </summary>
    public class AlarmItem : BaseObject, IAlarm
    {
        private readonly Dictionary<IAlarmRuleItem, AlarmRecord> _activeAlarms = new Dictionary<IAlarmRuleItem, AlarmRecord>();

        private AlarmServer _server;

        private BaseAlarmConditionConfig _conditionConfig;

        /// <summary>
        /// The items met and waiting for their rule's DelayInterval, with the time since when.
        /// </summary>
        private readonly Dictionary<IAlarmRuleItem, DateTime> _pending = new Dictionary<IAlarmRuleItem, DateTime>();

        private bool _held;

        private bool _between;

        private bool? _lastStart;

        private bool? _lastStop;

        public string TagPath { get; set; }

        /// <summary>
        /// 子变量全名，以 ";" 分隔
        /// </summary>
        public string TagChildren { get; set; }

        /// <summary>
        /// 关联模板名称
        /// </summary>
        public string TemplateLink { get; set; }

        public BaseAlarmConditionConfig ConditionConfig
        {
            get => _conditionConfig ?? (_conditionConfig = new AlarmNoneConditionConfig());
            set => _conditionConfig = value;
        }

        [JsonIgnore]
        public ITag Tag { get; private set; }

        [JsonIgnore]
        public RuleTemplate Template { get; private set; }

        /// <summary>
        /// The value checked before the current one and when it came; the change and rate items
        /// compare with it.
        /// </summary>
        [JsonIgnore]
        public object LastValue { get; private set; }

        [JsonIgnore]
        public DateTime LastTime { get; private set; }

        [JsonIgnore]
        public bool HasLastValue { get; private set; }

        /// <summary>
        /// When the value last changed; the no-change limit counts from it.
        /// </summary>
        [JsonIgnore]
        public DateTime ChangedTime { get; private set; }

        public bool IsActive(IAlarmRuleItem ruleItem)
        {
            lock (_activeAlarms)
            {
                return _activeAlarms.ContainsKey(ruleItem);
            }
        }

        /// <summary>
        /// Binds the tag and checks its current value. Without the tag or the template the item
        /// stays idle.
        /// </summary>
        public void Start(AlarmServer server)
        {
            _server = server;
            Template = null;
            if (!string.IsNullOrEmpty(TemplateLink))
            {
                server.AlarmManager.DicRuleTemplate.TryGetValue(TemplateLink, out RuleTemplate template);
                Template = template;
            }
            IBaseObject tag = null;
            if (!string.IsNullOrEmpty(TagPath))
            {
                ServerHostManager.GetServerHost().Project.Objects.TryGetValue(TagPath, out tag);
            }
            Tag = tag as ITag;
            if (Template == null || Tag == null)
            {
                Logger.Warn($"报警 {FullName}: 变量 {TagPath} 或模板 {TemplateLink} 不存在");
                return;
            }
            Tag.ValueChanged += TagValueChanged;
            server.Scanning += Scan;
            Check(Tag.Value);
        }

        /// <summary>
        /// Unbinds the tag; alarms still raised end as AlarmRevoceryUnknow.
        /// </summary>
        public void Stop()
        {
            if (Tag != null)
            {
                Tag.ValueChanged -= TagValueChanged;
            }
            if (_server != null)
            {
                _server.Scanning -= Scan;
            }
            lock (_activeAlarms)
            {
                foreach (var record in _activeAlarms.Values)
                {
                    _server?.Recover(record, AlarmStatus.AlarmRevoceryUnknow);
                }
                _activeAlarms.Clear();
                _pending.Clear();
                HasLastValue = false;
                _between = false;
                _lastStart = _lastStop = null;
            }
        }

        private void TagValueChanged(object sender, TagChangedEventArgs e)
        {
            if (e.EventType == ValueChangedType.Configuration)
            {
                return;
            }
            Check(e.Value);
        }

        /// <summary>
        /// Checks every enabled item of the template's rules against a new value.
        /// </summary>
        public void Check(object value)
        {
            Check(value, true);
        }

        private void Scan()
        {
            Check(LastValue, false);
        }

        /// <summary>
        /// While the condition holds, a new value, or the last one when the condition starts to
        /// hold, is checked against the rule items; at a scan between values a raised or waiting
        /// item stays met and a still value may pass its no-change limit. While the condition does
        /// not hold, raised alarms stay, or recover with IsRecoveryAlarm. An item of a rule with a
        /// DelayInterval raises once it has been met that many seconds.
        /// </summary>
        private void Check(object value, bool isNew)
        {
            if (Template == null)
            {
                return;
            }
            lock (_activeAlarms)
            {
                if (!isNew && !HasLastValue)
                {
                    return;
                }
                var now = DateTime.Now;
                if (isNew && !(HasLastValue && Equals(value, LastValue)))
                {
                    ChangedTime = now;
                }
                bool held = _held;
                _held = ConditionHolds();
                bool keep = !(ConditionConfig is AlarmExpressionConditionConfig expression && expression.IsRecoveryAlarm);
                var met = new List<(IAlarmRule rule, IAlarmRuleItem item)>();
                foreach (IAlarmRule rule in Template.RulesTemplate)
                {
                    foreach (IAlarmRuleItem item in rule.ChildRules)
                    {
                        if (item.Enable && (!_held ? keep && IsActive(item) : isNew || !held ? item.Check(value, this)
                            : IsActive(item) || _pending.ContainsKey(item) || (item as RateOfChangeLowRuleItem)?.IsStill(this) == true))
                        {
                            met.Add((rule, item));
                        }
                    }
                }
                foreach (var item in _activeAlarms.Keys.Where(k => !met.Any(m => m.item == k)).ToList())
                {
                    _server?.Recover(_activeAlarms[item], AlarmStatus.AlarmRevocery);
                    _activeAlarms.Remove(item);
                }
                foreach (var item in _pending.Keys.Where(k => !met.Any(m => m.item == k)).ToList())
                {
                    _pending.Remove(item);
                }
                foreach (var (rule, item) in met.Where(m => !_activeAlarms.ContainsKey(m.item)))
                {
                    int delay = rule is AnalogLimitRule limit ? limit.DelayInterval : (rule as AnalogDeviationRule)?.DelayInterval ?? 0;
                    if (delay > 0 && (now - (_pending.TryGetValue(item, out var since) ? since : _pending[item] = now)).TotalSeconds < delay)
                    {
                        continue;
                    }
                    _pending.Remove(item);
                    var record = new AlarmRecord
                    {
                        Name = item.Name,
                        AlarmSource = FullName,
                        LinkAlarmPath = TagPath,
                        AlarmType = Template.AlarmType,
                        AlarmRuleType = rule.AlarmRuleType,
                        AlarmLevel = item.AlarmLevel,
                        AlarmContent = item.AlarmContent,
                        Description = item.Description,
                        Value = value,
                        TriggerTime = DateTime.Now,
                        AlarmStatus = AlarmStatus.Triggered
                    };
                    _activeAlarms.Add(item, record);
                    _server?.Raise(record);
                }
                if (isNew)
                {
                    LastValue = value;
                    LastTime = now;
                    HasLastValue = true;
                }
            }
        }

        /// <summary>
        /// No condition always holds; an expression holds as its AlarmCondition says; a start and
        /// stop pair holds from its start to its stop.
        /// </summary>
        private bool ConditionHolds()
        {
            switch (ConditionConfig)
            {
                case AlarmExpressionConditionConfig expression:
                    return Fires(expression.Expression, expression.AlarmCondition, ref _lastStart);
                case AlarmStartStopConditionConfig startStop:
                    if (_between ? Fires(startStop.StopExpression, startStop.StopAlarmCondition, ref _lastStop) : Fires(startStop.StartExpression, startStop.StartAlarmCondition, ref _lastStart))
                    {
                        _between = !_between;
                    }
                    return _between;
                default:
                    return true;
            }
        }

        /// <summary>
        /// True/KeepToTrue while the expression is true, False/KeepToFalse while it is false,
        /// Change when it differs from its last evaluation.
        /// </summary>
        private bool Fires(string expression, ExpressionCondition condition, ref bool? last)
        {
            bool value = _server.IsTrue(expression);
            bool? previous = last;
            last = value;
            return condition == ExpressionCondition.Change ? previous.HasValue && previous != value
                : value == (condition == ExpressionCondition.True || condition == ExpressionCondition.KeepToTrue);
        }
    }
}
