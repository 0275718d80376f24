/*
 * Turns an object into a dictionary from property name to value, using reflection over its public
 * instance properties. Indexers are skipped because they need arguments. A null obj throws at
 * GetType.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZALVIRIO.SCADA.EAP.Helper
{
    /// <summary>
    /// 对象转字典
    /// </summary>
    public static class ObjectMapExtension
    {
        /// <summary>
        /// 公共实例属性名到值的字典（不含索引器）
        /// </summary>
        public static Dictionary<string, object> ObjectToMap(this object obj)
        {
            return obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => p.GetValue(obj));
        }
    }
}
