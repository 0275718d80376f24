/*
 * Checks a name column for the Excel import. Blank or whitespace text, a name NameValidationHelper
 * rejects, or one it reports as a keyword fails with a message; anything else passes.
 */
using ZALVIRIO.SCADA.Common.Helper;

namespace ZALVIRIO.SCADA.Helper.ExcellHelper
{
    /// <summary>
    /// 名称列：不能为空，须是合法的对象名且不是脚本保留字
    /// </summary>
    public class NameRule : IRule
    {
        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            // Non-string values are checked by their ToString text.
            var name = value?.ToString();
            if (string.IsNullOrWhiteSpace(name))
            {
                outMsg = "名称不能为空";
                return false;
            }
            if (!NameValidationHelper.IsValidName(name) || NameValidationHelper.IsKeyword(name))
            {
                outMsg = "名称不合法：" + name;
                return false;
            }
            return true;
        }
    }
}
