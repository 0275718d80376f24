using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.Helper
{
    public static class DictionaryHelper
    {
        /// <summary>
        /// The key of the first entry holding value; default(TKey) when none does.
        /// </summary>
        public static TKey GetKeyFromDicWithValue<TKey, TValue>(this Dictionary<TKey, TValue> dic, TValue value)
        {
            if (dic == null)
            {
                return default(TKey);
            }
            return dic.FirstOrDefault(pair => EqualityComparer<TValue>.Default.Equals(pair.Value, value)).Key;
        }
    }
}
