/*
 * Decides whether an event concerns a notification item, judged by the event's module name and
 * alarm level.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Event.Model;

namespace ZALVIRIO.SCADA.Notification
{
    /// <summary>
    /// 通知规则：事件的模块和级别都在选中范围内时通知；未选模块或级别时该项不限
    /// </summary>
    public class NotificationRule : BaseObject
    {
        /// <summary>
        /// 事件模块名
        /// </summary>
        public List<string> Modules { get; set; } = new List<string>();

        public List<AlarmLevel> Levels { get; set; } = new List<AlarmLevel>();

        public bool IsMatch(EventRecord record)
        {
            // An empty list allows anything, so a rule with both lists empty matches every event.
            // Modules {"A"} with no Levels matches events of any level from module A.
            return (Modules.Count == 0 || Modules.Contains(record.ModuleName))
                && (Levels.Count == 0 || Levels.Contains(record.Level));
        }
    }
}
