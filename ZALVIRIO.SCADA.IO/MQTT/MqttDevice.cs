/*
 * Bridges tags to an MQTT broker. Connect builds an MQTTnet client, hooks a receive handler,
 * connects, and subscribes to every non-empty tag register as a topic; only then does it store the
 * client in _client. The handler caches the latest payload text per topic in _received, and
 * ReadTags later copies that text into the tags on each poll. Writes publish the value text to the
 * tag's topic, and Disconnect disposes the client and clears the field.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using MQTTnet;
using MQTTnet.Protocol;
using ZALVIRIO.SCADA.IO.Mqtt;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IO.MQTT
{
    /// <summary>
    /// MQTT 设备：连到 MqttConfig 的代理，订阅每个变量的寄存器（主题），收到的消息文本换成变量的类型；
    /// 写变量即向该主题发布
    /// </summary>
    public class MqttDevice : BaseDevice
    {
        /// <summary>
        /// Holds the latest payload text per topic. It is concurrent because the receive handler
        /// writes it while ReadTags reads it. Disconnect does not clear it, so after a reconnect
        /// tags start from the last cached texts.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _received = new ConcurrentDictionary<string, string>();
        private IMqttClient _client;

        public MqttDevice()
        {
            ProtocolConfig = new MqttConfig();
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            var config = ProtocolConfig as MqttConfig ?? new MqttConfig();
            var factory = new MqttClientFactory();
            var client = factory.CreateMqttClient();
            // The handler is registered before connecting so that messages arriving right after
            // the subscription are caught. A newer message on a topic overwrites the older text.
            client.ApplicationMessageReceivedAsync += e =>
            {
                _received[e.ApplicationMessage.Topic] = e.ApplicationMessage.ConvertPayloadToString();
                return System.Threading.Tasks.Task.CompletedTask;
            };
            // An empty ClientID gets a new GUID without dashes on each connect. A clean session
            // keeps no broker-side subscriptions, so they are set up again on every connect.
            var builder = new MqttClientOptionsBuilder().WithTcpServer(config.ServerHost, config.Port)
                .WithClientId(string.IsNullOrEmpty(config.ClientID) ? Guid.NewGuid().ToString("N") : config.ClientID).WithCleanSession();
            if (!string.IsNullOrEmpty(config.ServerName))
            {
                builder.WithCredentials(config.ServerName, config.Password);
            }
            // One token covers both the connect and the subscribe: Timeout in milliseconds, or
            // 3000 when Timeout is not positive.
            using (var cts = new CancellationTokenSource(Timeout > 0 ? Timeout : 3000))
            {
                var result = client.ConnectAsync(builder.Build(), cts.Token).GetAwaiter().GetResult();
                if (result.ResultCode != MqttClientConnectResultCode.Success)
                {
                    client.Dispose();
                    return false;
                }
                var subscribe = factory.CreateSubscribeOptionsBuilder();
                foreach (var tag in IoTags)
                {
                    if (!string.IsNullOrEmpty(tag.Address?.Register))
                    {
                        subscribe.WithTopicFilter(f => f.WithTopic(tag.Address.Register).WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce));
                    }
                }
                client.SubscribeAsync(subscribe.Build(), cts.Token).GetAwaiter().GetResult();
            }
            // _client is assigned only after the connect and the subscribe both finish, so a
            // rejected connect leaves it unchanged.
            _client = client;
            return true;
        }

        protected override void Disconnect()
        {
            _client?.Dispose();
            _client = null;
        }

        /// <summary>
        /// 收到过消息的主题的变量取最新的值；断开时返回false
        /// </summary>
        protected override bool ReadTags()
        {
            // Relies on a successful Connect having set _client; a dropped link reports false so
            // the cycle fails.
            if (!_client.IsConnected)
            {
                return false;
            }
            foreach (var tag in IoTags)
            {
                // A tag whose topic has not received a message yet keeps its previous value and
                // quality.
                if (tag.Address?.Register != null && _received.TryGetValue(tag.Address.Register, out var text))
                {
                    try
                    {
                        // The text is converted to the tag's type. A FormatException marks only
                        // this tag Bad, and the loop goes on with the rest.
                        tag.UpdateValue(text, (ushort)DataQuality.Good);
                    }
                    catch (FormatException)
                    {
                        tag.UpdateQuality((ushort)DataQuality.Bad);
                    }
                }
            }
            return true;
        }

        protected override bool WriteTag(IIOTag tag, object value)
        {
            // Invariant culture keeps decimal points fixed, so 1.5 is published as "1.5" whatever
            // the machine locale. The publish is awaited synchronously, and its IsSuccess is the
            // write result.
            var text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            var message = new MqttApplicationMessageBuilder().WithTopic(tag.Address.Register).WithPayload(text).Build();
            return _client.PublishAsync(message).GetAwaiter().GetResult().IsSuccess;
        }
    }
}
