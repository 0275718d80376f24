/*
 * Converts time-of-day cells for spreadsheet import and export: a DateTime is written as 24-hour
 * "HH:mm", and text is parsed back with the invariant culture.
 */
using System;
using System.Globalization;
using ZALVIRIO.SCADA.Helper.ExcellHelper;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    /// <summary>
    /// 导入导出的时间列：单元格为 HH:mm，读回为当天该时刻
    /// </summary>
    public class DateTimeToHour : IExcelConverter
    {
        public object Convert(object value)
        {
            return value is DateTime time ? time.ToString("HH:mm") : value?.ToString();
        }

        /// <summary>
        /// A cell that holds no time gives null.
        /// </summary>
        public object ConvertBack(object value)
        {
            if (value is DateTime time)
            {
                return time;
            }
            // A time-only cell such as "08:30" parses to today's date at 08:30; a null or blank
            // cell gives null.
            return DateTime.TryParse(value?.ToString().Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : null;
        }
    }
}
