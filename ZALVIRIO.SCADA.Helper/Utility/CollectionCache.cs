/*
 * Keeps a list of items per string key. The concurrent dictionary handles key creation from
 * several threads, while each list is locked on itself for adds and reads.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.Helper.Utility
{
    /// <summary>
    /// 按键分组的缓存，一个键下可有多个项
    /// </summary>
    public class CollectionCache<T>
    {
        public ConcurrentDictionary<string, List<T>> BaseCollection { get; } = new ConcurrentDictionary<string, List<T>>();

        public void Add(string key, T item)
        {
            // GetOrAdd always returns the list actually stored for the key, so concurrent first
            // adds to one key go into the same list.
            var list = BaseCollection.GetOrAdd(key, _ => new List<T>());
            lock (list)
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// The first item stored under the key, or default when there is none.
        /// </summary>
        public T GetT(string key)
        {
            if (BaseCollection.TryGetValue(key, out var list))
            {
                lock (list)
                {
                    // An existing but empty list also gives default.
                    if (list.Count > 0)
                    {
                        return list[0];
                    }
                }
            }
            return default(T);
        }
    }
}
