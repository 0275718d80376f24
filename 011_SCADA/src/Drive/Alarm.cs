/*
 * Holds an alarm keyed by AlarmCode, whose close time is stamped by Close. Also defines the event
 * arguments that carry an alarm or a register's old and new values.
 */
using System;

namespace SCADA.Drive
{
    /// <summary>
    /// 设备报警,以 AlarmCode 区分
    /// </summary>
    public class Alarm
    {
        public string AlarmCode { get; set; }

        /// <summary>
        /// 报警解除时间,未解除为 null
        /// </summary>
        public DateTime? CloseTime { get; private set; }

        public void Close()
        {
            // Uses local time; a second call overwrites the first stamp.
            CloseTime = DateTime.Now;
        }
    }

    public class AlarmTriggedEventArgs : EventArgs
    {
        public Alarm Alarm { get; set; }
    }

    public class RegValueChangedEventArgs : EventArgs
    {
        public int? NewValue { get; set; }

        public int? OldValue { get; set; }
    }

    public class RegReadValueChangedEventArgs : EventArgs
    {
        public int? NewValue { get; set; }

        public int? OldValue { get; set; }
    }
}
