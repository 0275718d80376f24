using System;
using System.Globalization;

namespace ZALVIRIO.SCADA.Recipe.Helper
{
    /// <summary>
    /// 配方值比较
    /// </summary>
    public static class RecipeHelper
    {
        /// <summary>
        /// 两个值都能读成数字时按数值比较（"10" 与 10.0 相等），否则按文本比较；两个都为null时相等
        /// </summary>
        public static bool Compare(object src, object des)
        {
            if (src == null || des == null)
            {
                return src == null && des == null;
            }
            string s = Convert.ToString(src, CultureInfo.InvariantCulture);
            string d = Convert.ToString(des, CultureInfo.InvariantCulture);
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double sv)
                && double.TryParse(d, NumberStyles.Float, CultureInfo.InvariantCulture, out double dv))
            {
                return sv == dv;
            }
            return s == d;
        }

        /// <summary>
        /// 长度相同且逐项相等
        /// </summary>
        public static bool Compare(object[] src, object[] des)
        {
            if (src == null || des == null)
            {
                return src == null && des == null;
            }
            if (src.Length != des.Length)
            {
                return false;
            }
            for (int i = 0; i < src.Length; i++)
            {
                if (!Compare(src[i], des[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
