using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute
{
    /// <summary>
    /// 验证IPv4地址（点分十进制，每段0-255）。与IsNameAttribute一样只校验非空引用的字符串。
    /// </summary>
    public class IsIPAddressAttribute : ValidationAttribute
    {
        public IsIPAddressAttribute()
        {
        }

        /// <summary>
        /// 验证IP地址
        /// </summary>
        /// <param name="value"></param>
        public override bool IsValid(object value)
        {
            var v = value as string;
            if (v != null)
            {
                if (!Regex.IsMatch(v, @"^((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)$"))
                {
                    ErrorMessage = "IP地址不正确";
                    return false;
                }
            }
            // Null and non-string values pass; a required value must be checked elsewhere.
            return true;
        }
    }
}
