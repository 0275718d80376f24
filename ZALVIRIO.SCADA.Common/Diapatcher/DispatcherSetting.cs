/*
 * Settings that decide how and when a value is dispatched or recorded: the pattern, the period in
 * milliseconds, a dead zone, an optional absolute time and state recording. DispatcherUtil turns
 * them to and from text.
 */
using System;

namespace ZALVIRIO.SCADA.Common.Diapatcher
{
    /// <summary>
    /// 数据分发（记录）方式
    /// </summary>
    public enum DispatcherPattern
    {
        None,
        Timer,
        OnDemand,
        OnDemandAtTimerRate,
        OnDemandWithConsistentOnChange,
        Manual,
        NoDispatch,
        Never,
        All,
        ZALVIRIODictionaryId,
        Trigger
    }

    /// <summary>
    /// 数据分发设置：方式、周期（毫秒）、死区、绝对时间与状态记录
    /// </summary>
    public class DispatcherSetting
    {
        public DispatcherPattern DispatcherPattern { get; set; }

        public int Interval { get; set; }

        public double DeadZone { get; set; }

        public bool IsUseAbsTime { get; set; }

        public DateTime AbsTime { get; set; }

        public bool IsStateRecord { get; set; }

        /// <summary>
        /// Copies these settings into target.
        /// </summary>
        public void Clone(DispatcherSetting target)
        {
            // Target must not be null; all six values are copied, overwriting what target held.
            target.DispatcherPattern = DispatcherPattern;
            target.Interval = Interval;
            target.DeadZone = DeadZone;
            target.IsUseAbsTime = IsUseAbsTime;
            target.AbsTime = AbsTime;
            target.IsStateRecord = IsStateRecord;
        }
    }
}
