/*
 * Shows an ObjectCollection of alarm rules as a single text of its keys joined by semicolons. A
 * null value, a value of another type, or an empty collection gives an empty string.
 */
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common.Collection;
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class AlarmRulesConvetrter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ObjectCollection<IAlarm, IAlarmRule> rules = value as ObjectCollection<IAlarm, IAlarmRule>;
            if (rules == null || rules.Count == 0)
                return string.Empty;
            // string.Join writes each key with its ToString text, in the collection's key order,
            // so two keys A and B give "A;B".
            var keys = rules.Keys.ToArray();
            return string.Join(";", keys);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
