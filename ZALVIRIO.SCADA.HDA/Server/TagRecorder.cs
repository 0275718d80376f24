/*
 * Records one tag's values to a history store, either from a timer or from the tag's ValueChanged
 * event, depending on the dispatcher pattern. Both paths end in Record, which writes under a lock
 * and remembers the last written value. The timer and dead-zone checks compare against that value.
 * Dispose stops the timer and unsubscribes from the event, whichever path Start took.
 */
using System;
using System.Threading;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.HDA.Server
{
    /// <summary>
    /// 按归档设置记录一个变量：Timer 每个周期记录当前值；OnDemandAtTimerRate 每个周期记录变化了的值；
    /// OnDemand 在值变化超出死区（量程 MaxValue-MinValue 的百分比，无量程时为上次记录值的百分比）时记录；
    /// OnDemandWithConsistentOnChange 每次值更新都记录；这两种方式开始时先记录变量的当前值；其余方式不记录。
    /// IsUseAbsTime 时周期从 AbsTime 的时刻起算。
    /// </summary>
    public class TagRecorder : IDisposable
    {
        private readonly HistoryStore _store;
        private readonly string _measurement;
        private readonly string _tagName;
        private readonly ITag _tag;
        private readonly DispatcherSetting _setting;
        private Timer _timer;
        /// <summary>
        /// _hasLast is kept apart from _last because a recorded null is still a valid last value.
        /// </summary>
        private object _last;
        private bool _hasLast;

        /// <summary>
        /// The records carry tagName, the name the setting was given under.
        /// </summary>
        public TagRecorder(HistoryStore store, string measurement, string tagName, ITag tag, DispatcherSetting setting)
        {
            _store = store;
            _measurement = measurement;
            _tagName = tagName;
            _tag = tag;
            _setting = setting;
        }

        public void Start()
        {
            // An interval of zero or less falls back to one second.
            int interval = _setting.Interval > 0 ? _setting.Interval : 1000;
            switch (_setting.DispatcherPattern)
            {
                case DispatcherPattern.Timer:
                case DispatcherPattern.OnDemandAtTimerRate:
                    long due = 0;
                    if (_setting.IsUseAbsTime)
                    {
                        // Delay to the next moment a whole number of intervals from AbsTime's time
                        // of day, kept in [0, interval) by the double modulo: AbsTime 08:00:00,
                        // now 08:00:07.5 and interval 5000 give -7500 % 5000 = -2500, then (-2500
                        // + 5000) % 5000 = 2500 ms, a first tick at 08:00:10.
                        due = ((long)(_setting.AbsTime.TimeOfDay - DateTime.Now.TimeOfDay).TotalMilliseconds % interval + interval) % interval;
                    }
                    _timer = new Timer(_ => OnTimer(), null, due, interval);
                    break;
                case DispatcherPattern.OnDemand:
                case DispatcherPattern.OnDemandWithConsistentOnChange:
                    // A null current value is not recorded here, so the first change event has no
                    // last value and is recorded whatever the dead zone.
                    if (_tag.Value != null)
                        Record(_tag.Value);
                    _tag.ValueChanged += OnValueChanged;
                    break;
            }
        }

        private void OnTimer()
        {
            object value = _tag.Value;
            // Timer writes on every tick; OnDemandAtTimerRate writes on the first tick and later
            // only when Equals says the value differs from the last one recorded.
            if (_setting.DispatcherPattern == DispatcherPattern.Timer || !_hasLast || !Equals(value, _last))
            {
                Record(value);
            }
        }

        private void OnValueChanged(object sender, TagChangedEventArgs e)
        {
            // Only OnDemand filters by dead zone, and only once something has been recorded;
            // OnDemandWithConsistentOnChange writes every event.
            if (_setting.DispatcherPattern == DispatcherPattern.OnDemand && _hasLast && InDeadZone(e.Value))
            {
                return;
            }
            Record(e.Value);
        }

        private bool InDeadZone(object value)
        {
            // An equal value always counts as in the dead zone, even with DeadZone 0; a differing
            // non-numeric value is never filtered.
            if (Equals(value, _last))
                return true;
            double? now = HistoryStore.ToNumber(value), last = HistoryStore.ToNumber(_last);
            if (_setting.DeadZone <= 0 || now == null || last == null)
                return false;
            double? range = null;
            if (_tag is IRealTag real && HistoryStore.ToNumber(real.MaxValue) is double max && HistoryStore.ToNumber(real.MinValue) is double min)
                range = max - min;
            // Range 0 to 200 with DeadZone 5 absorbs changes up to 10; with no range, a last value
            // of 40 absorbs up to 2, and a last value of 0 absorbs nothing.
            return Math.Abs(now.Value - last.Value) <= Math.Abs(range ?? last.Value) * _setting.DeadZone / 100;
        }

        private void Record(object value)
        {
            lock (this)
            {
                // _last is set before the write, so a failed write still counts as recorded in
                // later comparisons.
                _last = value;
                _hasLast = true;
                try
                {
                    _store.Write(_measurement, _tagName, value, DateTime.Now);
                }
                catch (Exception ex)
                {
                    Logger.Warn("HDA 记录 " + _tagName + " 失败：" + ex.Message);
                }
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
            // Unsubscribing also runs for timer patterns, where it has no effect.
            _tag.ValueChanged -= OnValueChanged;
        }
    }
}
