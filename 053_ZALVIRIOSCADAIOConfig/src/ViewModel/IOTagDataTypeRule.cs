/*
 * Checks that a data-type cell holds one of the DataType strings from a lookup built once in the
 * constructor. The entry keyed 5 is removed from that lookup, so its string is rejected.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class IOTagDataTypeRule : IRule, IDisposable
    {
        public IOTagDataTypeRule()
        {
            // Keys are the enum's int values and values are the strings EnumHelper produces for
            // them.
            _dicDataType = EnumHelper.ConvertEnumToDictionary<DataType,int,string>(null);
            _dicDataType.Remove(5);
        }
        private Dictionary<int, string> _dicDataType;


        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            if (value == null || value == DBNull.Value)
            {
                outMsg = string.Format("数据类型值为空");
                return false;
            }
            // Reverse lookup from the cell's string to its key. Null and DBNull were rejected
            // above, so value is non-null here.
            var tmp1 = _dicDataType.GetKeyFromDicWithValue(value != null ? value.ToString() : null);
            int tmpValue;
            // To pass, two conditions must both hold: the string is a value in the lookup, and the
            // key found for it prints as an integer.
            if (!_dicDataType.ContainsValue(value.ToString()) || int.TryParse(tmp1.ToString(), out tmpValue) == false)
            {
                outMsg = string.Format("数据类型的值非法");
                return false;
            }
            else
            {
                return true;
            }

        }

        public void Dispose()
        {
            _dicDataType = null;
        }
    }
}
