/*
 * Accepts a conversion-type cell only when the IntAndStringEnumConverter for IoDataConvertType
 * maps it back to a non-null result. Otherwise it sets the conversion-type error message.
 */
using System;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class IoDataConvertTypeRule : IRule, IDisposable
    {
        private IntAndStringEnumConverter<IoDataConvertType> ioDataConvertTypeConverter = new IntAndStringEnumConverter<IoDataConvertType>();
        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            if (ioDataConvertTypeConverter.ConvertBack(value) == null)
            {
                outMsg = string.Format("转换类型非法");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Dispose drops the converter, so IsValidValue must not be called afterwards.
        /// </summary>
        public void Dispose()
        {
            ioDataConvertTypeConverter = null;
        }
    }
}
