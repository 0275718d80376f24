/*
 * A data link whose topic items sit in a tree of groups and whose messages use templates. Start
 * asks the link config for a channel; with one, it opens it and runs a TopicPublisher over this
 * link and that channel. Stop undoes this and clears both, so a later Start builds them afresh.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService.Templates;

namespace ZALVIRIO.SCADA.DataService
{
    /// <summary>
    /// 带主题分组与模板的链路（MQTT、RabbitMQ、队列、OPCUA 服务）
    /// </summary>
    public class GroupLink : DataLink
    {
        private IDataChannel _channel;
        private TopicPublisher _publisher;

        public GroupLink()
        {
            Groups = new ObjectCollection<GroupLink, BaseDataServiceGroup>(this);
            Templates = new ObjectCollection<DataLink, Template>(this);
        }

        public ObjectCollection<GroupLink, BaseDataServiceGroup> Groups { get; set; }

        public ObjectCollection<DataLink, Template> Templates { get; set; }

        /// <summary>
        /// Every topic item of the group tree, parents' items before their subgroups'.
        /// </summary>
        public List<TopicItem> GetItems()
        {
            // Depth first: a group's own items come before those of its subgroups, in collection
            // order.
            var items = new List<TopicItem>();
            foreach (var group in Groups)
            {
                AddItems(group, items);
            }
            return items;
        }

        private static void AddItems(BaseDataServiceGroup group, List<TopicItem> items)
        {
            items.AddRange(group.Items);
            foreach (var child in group.Groups)
            {
                AddItems(child, items);
            }
        }

        public override bool Start()
        {
            _channel = LinkConfig?.CreateChannel();
            if (_channel == null)
            {
                // No channel means the link type has no runtime here, so the base logs a warning
                // and returns false.
                return base.Start();
            }
            Logger.Info("数据链路 " + Name + " 启动");
            _channel.Open();
            _publisher = new TopicPublisher(this, _channel);
            _publisher.Start();
            return true;
        }

        public override bool Stop()
        {
            // The publisher stops before the channel it publishes to is closed.
            _publisher?.Stop();
            _channel?.Close();
            _publisher = null;
            _channel = null;
            return true;
        }
    }
}
