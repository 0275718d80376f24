/*
 * A BaseObject holding a queue's declaration flags, stored in RabbitMQChannel's SendItems and
 * ReceiveItems dictionaries; its Init, Start, Stop and handler methods have empty bodies.
 */
using System;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Interfaces;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Log.RabbitMQ
{
    public class RabbitMQItem : BaseObject
    {
        /// <summary>
        /// Excluded from JSON, so a deserialized item keeps this default exchange name.
        /// </summary>
        [JsonIgnore]
        public string ExchangeName { get; set; } = "MELLARIAExchange";
        public override string ClassType
        {
            get => typeof(RabbitMQItem).FullName + "," + typeof(RabbitMQItem).Assembly.ManifestModule.Name;
            set
            {
            }
        }

        [JsonIgnore]
        internal string RoutingKey => "";
        public bool Durable { get; set; }

        public bool Exclusive { get; set; }
        public bool AutoDelete { get; set; }

        internal void Init(object link)
        {
        }
        internal void Start(Server.RecordLogService link)
        {
        }
        internal void Stop()
        {
        }
        private void MqttClient_OnConnect(object sender, EventArgs e)
        {
        }

    }
}
