/*
 * Event data holding a text message, raised by ServerHost when a project fails to load.
 */
using System;

namespace ZALVIRIO.SCADA.Server
{
    /// <summary>
    /// 服务宿主消息事件参数
    /// </summary>
    public class MsgEventArgs : EventArgs
    {
        public MsgEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
