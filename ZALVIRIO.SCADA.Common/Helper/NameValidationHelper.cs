/*
 * Checks object names: IsValidName tests the pattern and IsKeyword the reserved script words; the
 * two checks are separate, so a caller wanting both must call both.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// 对象名称校验。名称会拼进以"."分隔的全名并在脚本中作为标识符使用，
    /// 所以须以字母、汉字或下划线开头，其后只含字母、汉字、数字或下划线。
    /// </summary>
    public static class NameValidationHelper
    {
        /// <summary>
        /// Examples: Tag_1 and _a pass, while 1Tag, a.b and a-b fail.
        /// </summary>
        private static readonly Regex NameRegex = new Regex(@"^[A-Za-z_\u4e00-\u9fa5][A-Za-z0-9_\u4e00-\u9fa5]*$");

        /// <summary>
        /// 脚本（Python）的保留字
        /// </summary>
        private static readonly HashSet<string> Keywords = new HashSet<string>
        {
            "False", "None", "True", "and", "as", "assert", "break", "class", "continue", "def", "del", "elif", "else",
            "except", "exec", "finally", "for", "from", "global", "if", "import", "in", "is", "lambda", "nonlocal",
            "not", "or", "pass", "print", "raise", "return", "try", "while", "with", "yield"
        };

        public static bool IsValidName(string name)
        {
            return !string.IsNullOrEmpty(name) && NameRegex.IsMatch(name);
        }

        public static bool IsKeyword(string name)
        {
            // The set compares case-sensitively, so if is reserved but If is not; null returns
            // false.
            return name != null && Keywords.Contains(name);
        }
    }
}
