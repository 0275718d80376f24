namespace ZALVIRIO.SCADA.DataService.Mqtt
{
    /// <summary>
    /// MQTT 主题项
    /// </summary>
    public class MqttItem : TopicItem
    {
        /// <summary>
        /// 发布服务等级（0～2）
        /// </summary>
        public byte PublishQosLevel { get; set; }

        public byte SubQosLevel { get; set; }

        public bool Retain { get; set; }
    }
}
