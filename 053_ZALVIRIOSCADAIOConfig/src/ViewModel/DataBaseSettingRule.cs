/*
 * Validates the historical-archive setting text. Empty text passes, and non-empty text must
 * contain at least one comma.
 */
using System;
using System.Linq;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    /// <summary>
    /// 数据库设置的导入规则
    /// </summary>
    public class DatabaseSettingRule : IRule
    {
        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;

            string HisArcData = value.ToString();

            if (string.IsNullOrEmpty(HisArcData))
            {
                return true;
            }
            else
            {
                // Without a comma, Split always yields one element, so only comma-free values are
                // rejected. For example, "a,b" passes and "ab" fails with the format message.
                if (!HisArcData.Contains(',') && HisArcData.Split(',').Length == 1)
                {
                    outMsg = "导入的历史归档数据格式不正确";
                    return false;
                }
                return true;
            }
        }
    }
}
