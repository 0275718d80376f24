using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Alarm.Conditions;
using ZALVIRIO.SCADA.Alarm.Interface;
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
            lock (_activeAlarms)
            {
                foreach (var record in _activeAlarms.Values)
                {
                    _server?.Recover(record, AlarmStatus.AlarmRevoceryUnknow);
                }
                _activeAlarms.Clear();
                HasLastValue = false;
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
        /// Checks every enabled item of the template's rules against the value.
        /// </summary>
        public void Check(object value)
        {
            if (Template == null)
            {
                return;
            }
            lock (_activeAlarms)
            {
                var met = new List<(IAlarmRule rule, IAlarmRuleItem item)>();
                foreach (IAlarmRule rule in Template.RulesTemplate)
                {
                    foreach (IAlarmRuleItem item in rule.ChildRules)
                    {
                        if (item.Enable && item.Check(value, this))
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
                foreach (var (rule, item) in met.Where(m => !_activeAlarms.ContainsKey(m.item)))
                {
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
                LastValue = value;
                LastTime = DateTime.Now;
                HasLastValue = true;
            }
        }
    }
}
