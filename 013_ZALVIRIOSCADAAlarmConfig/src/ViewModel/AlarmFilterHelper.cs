/*
 * Supplies the fixed choices for alarm filtering: a shared map, created on first use, from each
 * alarm rule type to its display label, and the list of alarm levels in a fixed order from Tips to
 * Fatal.
 */
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Alarm.Conditions;
using ZALVIRIO.SCADA.Alarm.Interface;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    public class AlarmFilterHelper
    {
        private static Dictionary<AlarmRuleType, string> _alarmRuleTypeDic;
        /// <summary>
        /// The filter view model also uses these labels for the reverse lookup from label to rule
        /// type, so each label must stay distinct.
        /// </summary>
        public static Dictionary<AlarmRuleType, string> AlarmRuleTypeDic => _alarmRuleTypeDic ?? (_alarmRuleTypeDic = new Dictionary<AlarmRuleType, string>()
        {
            {AlarmRuleType.Comparison, "模拟量越限报警"},
            {AlarmRuleType.Deviation, "模拟量偏差报警"},
            {AlarmRuleType.DeviationSetting, "模拟量定值报警"},
            {AlarmRuleType.RateOfChange, "模拟量变化率报警"},
            {AlarmRuleType.StateChange, "开关量报警"},
            {AlarmRuleType.SettingString, "字符串定值报警"},
            {AlarmRuleType.StringChange, "字符串值改变报警"},
        });

        public static List<AlarmLevel> GetAlarmLevels()
        {
            // A new list is built on every call, so a caller can change its copy without affecting
            // other callers.
            return new List<AlarmLevel>()
            {
                AlarmLevel.Tips,
                AlarmLevel.Caution,
                AlarmLevel.Concern,
                AlarmLevel.Serious,
                AlarmLevel.Fatal,
            };
        }
    }
}
