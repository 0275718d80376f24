/*
 * Converts an alarm condition config into the name of its ConditionType for display. A bound value
 * that is not a BaseAlarmConditionConfig shows as an empty string.
 */
using ZALVIRIO.SCADA.Alarm.Conditions;
using ZALVIRIO.SCADA.Common.Object;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class AlarmConditionConvetrter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BaseAlarmConditionConfig config = value as BaseAlarmConditionConfig;
            if (config == null) return string.Empty;
            return config.ConditionType.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back passes the value through unchanged; the displayed text is never
            // parsed.
            return value;
        }
    }
}
