using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Message;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Alarm
{
    /// <summary>
    /// 报警模块的命令对象：确认报警、查询报警历史、接收其他节点的报警（NetService）、EAP 添加报警
    /// （数据服务 Web API 的 Alarm/AckedAlarm、QueryAlarmRecord，网关的 AckedAlarm）
    /// </summary>
    public class AlarmCommand : BaseObject, IBaseCommand
    {
        /// <summary>
        /// 由 AddAlarm 产生的报警的来源与名称
        /// </summary>
        public const string EapSource = "EAP";

        private readonly AlarmServer _server;

        public AlarmCommand(AlarmServer server)
        {
            _server = server;
            Name = "AlarmCommand";
        }

        /// <summary>
        /// 本节点产生的、尚未恢复的报警，其他节点的 NetService 订阅它
        /// </summary>
        public AlarmCollection AlarmCollection { get; } = new AlarmCollection();

        /// <summary>
        /// Acknowledges the raised, not yet acknowledged alarms whose properties equal every key
        /// value (TriggerTime, AlarmSource, LinkAlarmPath, ...); false when none does.
        /// </summary>
        public bool AckedAlarm(Dictionary<string, object> keyValues)
        {
            return _server.Ack(record => keyValues != null && keyValues.All(key => Matches(record, key.Key, key.Value)));
        }

        /// <summary>
        /// The alarms recorded from start to end (each raise, acknowledgement and recovery), oldest
        /// first or newest first when isDesc, at most maxCount of them when it is above 0; the
        /// filter's empty lists choose all.
        /// </summary>
        public List<AlarmRecord> QueryAlarmRecord(DateTime startTime, DateTime endTime, AlarmQueryFilter filter, int maxCount, bool isDesc)
        {
            List<string> texts;
            try
            {
                texts = _server.ReadHistory(startTime, endTime);
            }
            catch (Exception ex)
            {
                Logger.Warn("报警历史查询失败：" + ex.Message);
                texts = new List<string>();
            }
            filter = filter ?? new AlarmQueryFilter();
            var records = texts.Select(JsonConvert.DeserializeObject<AlarmRecord>)
                .Where(r => In(filter.Status, r.AlarmStatus) && In(filter.Levels, r.AlarmLevel) && In(filter.RuleTypes, r.AlarmRuleType)).ToList();
            if (isDesc)
            {
                records.Reverse();
            }
            return maxCount > 0 ? records.Take(maxCount).ToList() : records;
        }

        /// <summary>
        /// The other node's alarm collection (JSON) when the link starts.
        /// </summary>
        public void SetIntiAlarmsFromRemote(string alarms)
        {
            SetRemoteAlarms(JObject.Parse(alarms)[nameof(AlarmCollection.Alarms)]);
        }

        /// <summary>
        /// The changes of the other node's alarm collection.
        /// </summary>
        public void UpdateAlarmsFromRemote(List<Msg> msgs)
        {
            foreach (var msg in msgs.OfType<PropertyMsg>().Where(m => m.PropertyName == nameof(AlarmCollection.Alarms)))
            {
                SetRemoteAlarms(msg.Value == null ? null : JToken.FromObject(msg.Value));
            }
        }

        /// <summary>
        /// 添加报警：EAP 报警，未确认时不再重复产生；确认即恢复
        /// </summary>
        public void AddAlarm()
        {
            lock (this)
            {
                if (!_server.AlarmRecords.Any(r => r.AlarmSource == EapSource && !r.IsRemote && r.AlarmStatus == AlarmStatus.Triggered))
                {
                    _server.Raise(new AlarmRecord { Name = EapSource, AlarmSource = EapSource, AlarmType = AlarmType.Others, TriggerTime = DateTime.Now, AlarmStatus = AlarmStatus.Triggered });
                }
            }
        }

        /// <summary>
        /// The other node's raised alarms take the place of those taken before: a new one is
        /// raised here, one no longer listed recovers, a changed status (acknowledged) is taken
        /// over. Ignored while the module is stopped.
        /// </summary>
        private void SetRemoteAlarms(JToken alarms)
        {
            var records = alarms?.ToObject<List<AlarmRecord>>() ?? new List<AlarmRecord>();
            lock (this)
            {
                if (!_server.IsRunning)
                {
                    return;
                }
                var taken = _server.AlarmRecords.Where(r => r.IsRemote).ToList();
                foreach (var old in taken.Where(o => !records.Any(r => SameAlarm(o, r))))
                {
                    _server.Recover(old, AlarmStatus.AlarmRevocery);
                }
                foreach (var record in records)
                {
                    var old = taken.FirstOrDefault(o => SameAlarm(o, record));
                    if (old == null)
                    {
                        record.IsRemote = true;
                        _server.Raise(record);
                    }
                    else if (old.AlarmStatus != record.AlarmStatus)
                    {
                        old.AlarmStatus = record.AlarmStatus;
                        _server.Changed(old, DateTime.Now);
                    }
                }
            }
        }

        private static bool SameAlarm(AlarmRecord a, AlarmRecord b)
        {
            return a.AlarmSource == b.AlarmSource && a.Name == b.Name && a.TriggerTime == b.TriggerTime;
        }

        /// <summary>
        /// The key value converted to the property's type (a time given as text, a kind as its
        /// number or name); times compare as the same instant.
        /// </summary>
        private static bool Matches(AlarmRecord record, string name, object value)
        {
            var property = typeof(AlarmRecord).GetProperty(name);
            var own = property?.GetValue(record);
            if (property == null || own == null || value == null)
            {
                return property != null && own == value;
            }
            var converted = JToken.FromObject(value).ToObject(property.PropertyType == typeof(object) ? own.GetType() : property.PropertyType);
            return own is DateTime time ? time.ToUniversalTime() == ((DateTime)converted).ToUniversalTime() : Equals(own, converted);
        }

        private static bool In<T>(List<T> chosen, T value)
        {
            return chosen == null || chosen.Count == 0 || chosen.Contains(value);
        }
    }

    /// <summary>
    /// "Alarm._AlarmRecordCollection._AlarmCollection": Alarms changes (a new list) whenever one
    /// of this node's alarms is raised, acknowledged or recovered.
    /// </summary>
    public class AlarmCollection : BaseObject
    {
        private List<AlarmRecord> _alarms = new List<AlarmRecord>();

        public AlarmCollection()
        {
            Name = "_AlarmCollection";
        }

        public override string FullName => "Alarm._AlarmRecordCollection." + Name;

        public List<AlarmRecord> Alarms
        {
            get => _alarms;
            set
            {
                _alarms = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// 报警历史查询的过滤条件（状态、级别、规则类型）；空表不过滤
    /// </summary>
    public class AlarmQueryFilter
    {
        public List<AlarmStatus> Status { get; set; }

        public List<AlarmLevel> Levels { get; set; }

        public List<AlarmRuleType> RuleTypes { get; set; }
    }
}
