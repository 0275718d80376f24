/*
 * Handles a value table kept in a cell as JSON text for a Dictionary<object, object>. The rule
 * lets empty cells through and otherwise requires the text to deserialize to a non-null
 * dictionary. The converter writes a non-empty dictionary as JSON and reads JSON text back into a
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.Common.Helper;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    /// <summary>
    /// 值表规则
    /// </summary>
    public class ValueTableRule : IRule, IDisposable
    {
        private NotNullRule _notNullRule=new NotNullRule();
        public bool IsValidValue(object value, out string outMsg)
        {

            // A value the not-null check rejects is accepted as an empty table, with that check's
            // message left in outMsg.
            if (!_notNullRule.IsValidValue(value, out outMsg))
            {
                return true;
            }

            // Only a null result from JsonHelper is reported here as an illegal value table.
            Dictionary<object, object> dic = JsonHelper.JsonDeserialize<Dictionary<object, object>>(value.ToString());
            if (dic == null)
            {
                outMsg = string.Format("值表非法");
                return false;
            }
            return true;
        }

        public void Dispose()
        {
            _notNullRule = null;
        }
    }


    public class ValueTableConverter : IExcelConverter
    {
        public object Convert(object value)
        {

            // Null, an object that is not a Dictionary<object, object>, and an empty dictionary
            // all become DBNull.Value. A dictionary with one or more entries is serialized.
            if (value == null)
            {
                return DBNull.Value;
            }
            else
            {
                var tmp = value as Dictionary<object, object>;
                if (tmp == null || tmp.Count <= 0)
                {
                    return DBNull.Value;
                }
            }


            return JsonHelper.JsonSerialize(value);
        }

        public object ConvertBack(object value)
        {
            // Null maps to null. Any other value is read through ToString and deserialized by
            // JsonHelper.
            if (value==null)
            {
                return null;
            }

            return (Dictionary<object, object>)JsonHelper.JsonDeserialize<Dictionary<object, object>>(value.ToString());
        }
    }
}
