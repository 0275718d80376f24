/*
 * Converts a DispatcherSetting to and from one line of semicolon-separated parts: the pattern name
 * first, then optional key=value parts and a bare StateRecord flag. GetDispatchConfig writes only
 * the parts that carry information, and GetDispatchSetting reads them back in any order, starting
 * from a default setting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZALVIRIO.SCADA.Common.Diapatcher;

namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// 分发设置与其文本（表格显示、Excel 导入导出）的转换，
    /// 如 "Timer;Interval=1000;DeadZone=0.5;AbsTime=00:00:00.200;StateRecord"
    /// </summary>
    public static class DispatcherUtil
    {
        public static string GetDispatchConfig(DispatcherSetting setting)
        {
            if (setting == null)
            {
                return string.Empty;
            }
            var parts = new List<string> { setting.DispatcherPattern.ToString() };
            // Interval is written only for the two timer-driven patterns; for example Timer with
            // 1000 ms, dead zone 0.5 and nothing else gives Timer;Interval=1000;DeadZone=0.5.
            if (setting.DispatcherPattern == DispatcherPattern.Timer || setting.DispatcherPattern == DispatcherPattern.OnDemandAtTimerRate)
            {
                parts.Add("Interval=" + setting.Interval);
            }
            if (setting.DeadZone != 0)
            {
                parts.Add("DeadZone=" + setting.DeadZone.ToString(CultureInfo.InvariantCulture));
            }
            if (setting.IsUseAbsTime)
            {
                // Only the time of day is kept; the date part of AbsTime is not written.
                parts.Add("AbsTime=" + setting.AbsTime.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture));
            }
            if (setting.IsStateRecord)
            {
                parts.Add("StateRecord");
            }
            return string.Join(";", parts);
        }

        /// <summary>
        /// Reads the text GetDispatchConfig writes; unknown or malformed parts are left at their
        /// defaults.
        /// </summary>
        public static DispatcherSetting GetDispatchSetting(string config)
        {
            var setting = new DispatcherSetting();
            if (string.IsNullOrWhiteSpace(config))
            {
                return setting;
            }
            // Empty parts, such as the one after a trailing ';', and parts with unreadable values
            // match no branch and are ignored.
            foreach (var part in config.Split(';'))
            {
                var pair = part.Split(new[] { '=' }, 2);
                var key = pair[0].Trim();
                var value = pair.Length > 1 ? pair[1].Trim() : null;
                // A part counts as a pattern only when it has no '='; Enum.TryParse is
                // case-sensitive here, and a later pattern part overrides an earlier one.
                if (Enum.TryParse(key, out DispatcherPattern pattern) && value == null)
                {
                    setting.DispatcherPattern = pattern;
                }
                else if (key == "Interval" && int.TryParse(value, out var interval))
                {
                    setting.Interval = interval;
                }
                else if (key == "DeadZone" && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var deadZone))
                {
                    setting.DeadZone = deadZone;
                }
                else if (key == "AbsTime" && DateTime.TryParseExact(value, "HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out var absTime))
                {
                    setting.IsUseAbsTime = true;
                    // The parsed date is dropped: 00:00:00.200 becomes DateTime.MinValue plus 200
                    // ms, matching the HH:mm:ss.fff text written above.
                    setting.AbsTime = DateTime.MinValue.Add(absTime.TimeOfDay);
                }
                else if (key == "StateRecord")
                {
                    setting.IsStateRecord = true;
                }
            }
            return setting;
        }
    }
}
