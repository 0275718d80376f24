/*
 * Result envelope that RpcServer sends as JSON and RpcClient rebuilds. Error starts as a new
 * instance, so callers can read Error.Message without a null check.
 */
using System;

namespace ZALVIRIO.SCADA.SuperSocket.Rpc
{
    /// <summary>
    /// 调用结果
    /// </summary>
    public class Response<T>
    {
        public bool IsSuccess { get; set; }

        public T Data { get; set; }

        public Error Error { get; set; } = new Error();
    }

    /// <summary>
    /// 调用失败的原因
    /// </summary>
    public class Error
    {
        public string Message { get; set; }

        /// <summary>
        /// Message 中是否含有 text
        /// </summary>
        public bool SearchError(string text, bool ignoreCase = false)
        {
            // Uses ordinal comparison and returns false when Message is null; for example
            // SearchError(RpcServer.MethodNotFound) detects an unknown method.
            return Message != null && Message.IndexOf(text, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
        }
    }
}
