/*
 * A link's message transport: open, close, and publish a topic item's message.
 */
namespace ZALVIRIO.SCADA.DataService
{
    /// <summary>
    /// 链路的消息通道
    /// </summary>
    public interface IDataChannel
    {
        void Open();

        void Close();

        void Publish(TopicItem item, string topic, string message);
    }
}
