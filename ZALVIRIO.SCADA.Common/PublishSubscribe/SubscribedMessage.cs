/*
 * One pulled batch of subscription messages, in which Data starts as an empty list rather than
 * null.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Message;

namespace ZALVIRIO.SCADA.Common.PublishSubscribe
{
    /// <summary>
    /// 一次拉取的订阅数据；Succeed 为 false 表示订阅已不存在，需重新订阅
    /// </summary>
    public class SubscribedMessage
    {
        public bool Succeed { get; set; }

        public List<Msg> Data { get; set; } = new List<Msg>();
    }
}
