/*
 * Wraps one received AppMessage for the MessageRecevied event, which RpcClient handles.
 */
using System;

namespace ZALVIRIO.SCADA.SuperSocket.Message
{
    /// <summary>
    /// 收到数据包的事件参数
    /// </summary>
    public class MessageArgs : EventArgs
    {
        public MessageArgs(AppMessage appMessage)
        {
            AppMessage = appMessage;
        }

        public AppMessage AppMessage { get; }
    }
}
