/*
 * Accepts a refresh-mode cell only when the IntAndStringEnumConverter for RefreshModel maps it
 * back to a non-null result. Otherwise it sets the refresh-mode error message.
 */
using System;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    /// <summary>
    /// 更新模式规则
    /// </summary>
    public class RefreshModeRule : IRule, IDisposable
    {
        private IntAndStringEnumConverter<RefreshModel> refreshModeConverter = new IntAndStringEnumConverter<RefreshModel>();
        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            if (refreshModeConverter.ConvertBack(value) == null)
            {
                outMsg = string.Format("更新模式非法");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Dispose drops the converter, so IsValidValue must not be called afterwards.
        /// </summary>
        public void Dispose()
        {
            refreshModeConverter = null;
        }
    }
}
