using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common.Event;

namespace ZALVIRIO.SCADA.Alarm
{
    /// <summary>
    /// 报警记录: one raised alarm of an alarm item's rule item.
    /// </summary>
    public class AlarmRecord
    {
        /// <summary>
        /// 规则项名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 报警项全名
        /// </summary>
        public string AlarmSource { get; set; }

        /// <summary>
        /// 关联变量
        /// </summary>
        public string LinkAlarmPath { get; set; }

        public AlarmType AlarmType { get; set; }

        public AlarmRuleType AlarmRuleType { get; set; }

        public AlarmLevel AlarmLevel { get; set; }

        public string AlarmContent { get; set; }

        public string Description { get; set; }

        public object Value { get; set; }

        public DateTime TriggerTime { get; set; }

        public DateTime? RecoveryTime { get; set; }

        public AlarmStatus AlarmStatus { get; set; }

        /// <summary>
        /// Taken from another node by the AlarmCommand; not recorded nor passed on here.
        /// </summary>
        internal bool IsRemote { get; set; }
    }

    /// <summary>
    /// Alarm events of the chosen alarms, levels and rule kinds.
    /// </summary>
    public class AlarmFilter : BaseEventArgsFilter
    {
        public List<string> Alarms { get; set; } = new List<string>();

        public List<AlarmLevel> AlarmLevels { get; set; } = new List<AlarmLevel>();

        public List<AlarmRuleType> AlarmRuleTypes { get; set; } = new List<AlarmRuleType>();

        public override string GetFilterDisplay()
        {
            return string.Join(";", Alarms);
        }
    }
}
