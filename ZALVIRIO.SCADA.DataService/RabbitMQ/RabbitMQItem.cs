/*
 * Carries the queue declaration flags that RabbitMQChannel.Publish uses. Durable also marks each
 * message as persistent.
 */
namespace ZALVIRIO.SCADA.DataService.RabbitMQ
{
    /// <summary>
    /// RabbitMQ 主题项：队列的持久化、独占、自动删除
    /// </summary>
    public class RabbitMQItem : TopicItem
    {
        public bool Durable { get; set; }

        public bool Exclusive { get; set; }

        public bool AutoDelete { get; set; }
    }
}
