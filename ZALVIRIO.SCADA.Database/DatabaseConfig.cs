/*
 * Bundles a history database's connection, storage strategy and three provider type strings into
 * one object that Newtonsoft.Json saves and loads.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Database.Interfaces;

namespace ZALVIRIO.SCADA.Database
{
    /// <summary>
    /// 历史数据库配置：连接、存储策略及客户端、连接配置、日志的提供类型（"类型全名,程序集.dll"）
    /// </summary>
    public class DatabaseConfig
    {
        /// <summary>
        /// 连接配置，保存时带类型名，读回为原类型
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public IConnectionConfig Config { get; set; }

        /// <summary>
        /// Not initialised here, so a new config has null strategies until one is assigned or read
        /// from JSON.
        /// </summary>
        public DatabaseStrategies DatabaseStrategies { get; set; }

        public string ClientProviderString { get; set; }

        public string ConfigProviderString { get; set; }

        public string LogProviderString { get; set; }
    }
}
