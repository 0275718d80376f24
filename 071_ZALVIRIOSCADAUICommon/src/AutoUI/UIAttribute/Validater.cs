/*
 * Two ValidationAttribute subclasses check names, one for channels and one stricter one for other
 * names. IsValid stops at the first rule a string breaks and writes that rule's message into
 * ErrorMessage just before returning false. Any value that is not a string, including null, skips
 * every rule and passes.
 */
using ZALVIRIO.SCADA.Common.Helper;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute
{
    public class IsChannelNameAttribute : ValidationAttribute
    {
        public IsChannelNameAttribute()
        {
        }

        /// <summary>
        /// 验证名字，通道名称
        /// </summary>
        /// <param name="value"></param>
        public override bool IsValid(object value)
        {
            var v = value as string;
            // as yields null for non-strings, so a number or null goes straight to return true.
            if (v != null)
            {
                // v is non-null here, so this catches only the empty string.
                if (string.IsNullOrEmpty(v))
                {
                    ErrorMessage = "名称不能为空";
                    return false;
                }

                if (Regex.IsMatch(v, @"\s"))
                {
                    ErrorMessage = "名称不能有空格";
                    return false;
                }
                // Rejects all-digit names such as "123"; "a1" passes.
                if (Regex.IsMatch(v, @"^\d{1,}$"))
                {
                    ErrorMessage = "名称不能全是数值";
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// 验证名字
    /// </summary>
    public class IsNameAttribute : ValidationAttribute
    {
        public IsNameAttribute()
        {
        }

        /// <summary>
        /// 验证名字
        /// </summary>
        /// <param name="value"></param>
        public override bool IsValid(object value)
        {
            var v = value as string;
            if (v != null)
            {
                if (string.IsNullOrEmpty(v))
                {
                    ErrorMessage = "名称不能为空";
                    return false;
                }

                if (Regex.IsMatch(v, @"\s"))
                {
                    ErrorMessage = "名称不能有空格";
                    return false;
                }
                if (Regex.IsMatch(v, @"^\d{1,}$"))
                {
                    ErrorMessage = "名称不能全是数值";
                    return false;
                }
                // Checks stop at the first hit, so "1-a" gets the illegal-character message, not
                // the leading-digit one.
                if (v.Contains("-") || v.Contains("/"))
                {
                    ErrorMessage = "名称含有非法字符";
                    return false;
                }
                // Catches names such as "1abc" that passed the all-digits test.
                if (Regex.IsMatch(v, "^[0-9]"))
                {
                    ErrorMessage = "名称不能以数字开头";
                    return false;
                }
                // Last check; the result of NameValidationHelper.IsValidName alone decides it.
                if (!NameValidationHelper.IsValidName(v))
                {
                    ErrorMessage = "名字非法";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs IsValid and, on failure, puts source in front of the message. Each failing path
        /// assigns ErrorMessage afresh first, so prefixes do not pile up across calls. On success
        /// ErrorMessage is left as it was.
        /// </summary>
        public bool IsValid(string source, object value)
        {
            bool ok = true;
            if (!IsValid(value))
            {
                if (!string.IsNullOrEmpty(source))
                {
                    ErrorMessage = source + ErrorMessage;
                }
                ok = false;
            }
            return ok;
        }
    }
}
