namespace ZALVIRIO.SCADA.DataService.Cache
{
    /// <summary>
    /// 断线时数据处理
    /// </summary>
    public enum BrokeDataMode
    {
        /// <summary>
        /// 丢弃
        /// </summary>
        Discard,
        /// <summary>
        /// 缓存并在重连后续传
        /// </summary>
        CacheAndTransition
    }

    /// <summary>
    /// 断线缓存配置
    /// </summary>
    public class CacheConfig
    {
        public string CacheFilePath { get; set; }

        /// <summary>
        /// 缓存时间（分）
        /// </summary>
        public int PersistenceTime { get; set; } = 60;

        public BrokeDataMode BrokeDataMode { get; set; }
    }
}
