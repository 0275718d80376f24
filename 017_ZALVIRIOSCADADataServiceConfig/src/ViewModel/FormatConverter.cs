/*
 * Converts template formats to and from JSON text for spreadsheet columns; null maps to
 * DBNull.Value going out and to null coming back, while other values are serialized as IFormat or
 * parsed from their string form.
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using System;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class FormatConverter : IExcelConverter
    {
        public object Convert(object value)
        {
            if (value == null) return DBNull.Value;
            return JsonHelper.JsonSerialize(value as IFormat);
        }

        public object ConvertBack(object value)
        {
            if (value == null)
            {
                return null;
            }
            return JsonHelper.JsonDeserialize<IFormat>(value.ToString());
        }
    }
}
