using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.DataService
{
    /// <summary>
    /// 数据链路：一个对外连接及其配置
    /// </summary>
    [JsonConverter(typeof(DataServiceJsonConverter<DataLink>))]
    public abstract class DataLink : BaseObject
    {
        public BaseLinkConfig LinkConfig { get; set; }

        /// <summary>
        /// A link type without a runtime here is only logged.
        /// </summary>
        public virtual bool Start()
        {
            Logger.Warn("数据链路 " + Name + "（" + LinkConfig?.ClassType + "）没有运行时，未启动");
            return false;
        }

        public virtual bool Stop()
        {
            return true;
        }
    }

    /// <summary>
    /// 链路配置基类；DevType 为其配置视图 "类型全名,程序集.dll"
    /// </summary>
    [JsonConverter(typeof(DataServiceJsonConverter<BaseLinkConfig>))]
    public abstract class BaseLinkConfig : BaseObject
    {
        public bool Enable { get; set; }

        public abstract string DevType { get; }

        /// <summary>
        /// The channel that carries this link's messages; null when the link type has no runtime.
        /// </summary>
        public virtual IDataChannel CreateChannel()
        {
            return null;
        }
    }
}
