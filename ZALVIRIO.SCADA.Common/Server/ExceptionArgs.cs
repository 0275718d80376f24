/*
 * Event data carrying the exception that ServerHost.LoadProject caught while loading.
 */
using System;

namespace ZALVIRIO.SCADA.Server
{
    /// <summary>
    /// 服务宿主错误事件参数
    /// </summary>
    public class ExceptionArgs : EventArgs
    {
        public ExceptionArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
