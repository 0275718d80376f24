using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.DataService
{
    /// <summary>
    /// 主题项：关联变量及其发送方式、模板
    /// </summary>
    [JsonConverter(typeof(DataServiceJsonConverter<TopicItem>))]
    public class TopicItem : BaseObject
    {
        /// <summary>
        /// ReadOnly publishes the tag (producer), WriteOnly receives (consumer), ReadWrite both.
        /// </summary>
        public string RWModel { get; set; } = "ReadOnly";

        public string FullTagPath { get; set; }

        public DispatcherSetting DispatcherConfig { get; set; } = new DispatcherSetting();

        /// <summary>
        /// 消费死区
        /// </summary>
        public double ConsumerDeadBand { get; set; }

        public string TemplateName { get; set; }

        public string CustomTopic { get; set; }
    }
}
