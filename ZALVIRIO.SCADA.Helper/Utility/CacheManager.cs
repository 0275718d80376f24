using System;

namespace ZALVIRIO.SCADA.Helper.Utility
{
    /// <summary>
    /// 缓存请求管理：请求时调用对应的获取委托，并以 ReceivedEvent 通知取到的项
    /// </summary>
    public class CacheManager<T>
    {
        /// <summary>
        /// 按键获取
        /// </summary>
        public Func<string, T> AddEntity { get; set; }

        /// <summary>
        /// 按键和批次获取
        /// </summary>
        public Func<string, string, T> AddFunc2 { get; set; }

        /// <summary>
        /// 按键和序列号获取
        /// </summary>
        public Func<string, string, T> AddbySn { get; set; }

        public event EventHandler<CacheItemArg<T>> ReceivedEvent;

        public T Require(string key)
        {
            return Received(key, AddEntity == null ? default(T) : AddEntity(key));
        }

        public T Require(string key, string lotCode)
        {
            return Received(key, AddFunc2 == null ? default(T) : AddFunc2(key, lotCode));
        }

        /// <summary>
        /// Asks by key only; the record number selects no other handler.
        /// </summary>
        public T Require(string key, int recordNo)
        {
            return Require(key);
        }

        private T Received(string key, T item)
        {
            if (item != null)
            {
                ReceivedEvent?.Invoke(this, new CacheItemArg<T> { Key = key, Item = item });
            }
            return item;
        }
    }
}
