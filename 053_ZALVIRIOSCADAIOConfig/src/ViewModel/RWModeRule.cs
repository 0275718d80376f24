/*
 * Accepts a read-write-mode cell only when the IntAndStringEnumConverter for ReadWriteMode maps it
 * back to a non-null result. Otherwise it sets the read-write-mode error message.
 */
using System;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.Common.Helper;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    /// <summary>
    /// 读写模式
    /// </summary>
    public class RWModeRule : IRule, IDisposable
    {
        private IntAndStringEnumConverter<ReadWriteMode> rWModeConverter = new IntAndStringEnumConverter<ReadWriteMode>();
        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            if (rWModeConverter.ConvertBack(value) == null)
            {
                outMsg = string.Format("读写模式非法");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Dispose drops the converter, so IsValidValue must not be called afterwards.
        /// </summary>
        public void Dispose()
        {
            rWModeConverter = null;
        }
    }
}
