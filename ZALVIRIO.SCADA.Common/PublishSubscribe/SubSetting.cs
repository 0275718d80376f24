/*
 * Subscription settings made up of an empty base type and a pull subscription. The pull
 * subscription names a source, exact object paths or wildcard patterns, and how received data is
 * cached.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.Common.PublishSubscribe
{
    /// <summary>
    /// 订阅设置
    /// </summary>
    public class SubSetting
    {
    }

    /// <summary>
    /// 拉取式订阅：按对象路径或通配模式订阅，并按缓存方式保留数据
    /// </summary>
    public class PullSubSetting : SubSetting
    {
        public string Source { get; set; }

        public List<string> ObjectPaths { get; set; }

        public List<string> WildCardPatterns { get; set; }

        public DataCacheMode DataCacheMode { get; set; }
    }

    /// <summary>
    /// 订阅数据的缓存方式
    /// </summary>
    public enum DataCacheMode
    {
        None,
        LastValue,
        AllValue
    }
}
