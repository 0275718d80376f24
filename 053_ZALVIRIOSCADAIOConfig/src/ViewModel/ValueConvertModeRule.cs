/*
 * Validates a value-conversion-mode cell. A value the not-null check rejects passes as empty,
 * "N/A" passes, and anything else must be mapped back by the EnumConverter for
 * IoDataConverterMode. Exceptions are logged and give false.
 */
using System;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class ValueConvertModeRule : IRule, IDisposable
    {
        private NotNullRule _notNullRule = new NotNullRule();
        private EnumConverter<IoDataConverterMode> _ioDataConverterMode = new EnumConverter<IoDataConverterMode>();

        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            try
            {
                if (_notNullRule.IsValidValue(value, out outMsg))
                {
                    // "N/A" is checked first, so it never reaches the converter.
                    if (value.ToString() == "N/A")
                        return true;
                    if (_ioDataConverterMode.ConvertBack(value) == null)
                    {
                        outMsg = string.Format("值转换模式非法");
                        return false;
                    }                    
                }

                // Empty values also exit here, with the not-null check's message still in outMsg.
                return true;
             }
            catch (Exception err)
            {
                Logger.Exception(err);
                return false;
            }
        }

        /// <summary>
        /// Dispose drops both helpers, so IsValidValue must not be called afterwards.
        /// </summary>
        public void Dispose()
        {
            _notNullRule = null;
            _ioDataConverterMode=null;
        }
    }
}
