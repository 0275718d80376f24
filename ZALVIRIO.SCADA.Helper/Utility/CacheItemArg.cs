/*
 * Carries a key and the item fetched for it to event handlers.
 */
using System;

namespace ZALVIRIO.SCADA.Helper.Utility
{
    /// <summary>
    /// 缓存项到达事件参数
    /// </summary>
    public class CacheItemArg<T> : EventArgs
    {
        public string Key { get; set; }

        public T Item { get; set; }
    }
}
