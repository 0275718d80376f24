/*
 * Request body that RpcClient serializes; RpcServer reads MethodName, Headers and Paras back from
 * the JSON by name.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.SuperSocket.Rpc
{
    /// <summary>
    /// RPC 调用：方法名、参数与请求头（如 TokenId）
    /// </summary>
    public class RpcPara
    {
        public string MethodName { get; set; }

        public object[] Paras { get; set; }

        public Dictionary<string, string> Headers { get; set; }
    }
}
