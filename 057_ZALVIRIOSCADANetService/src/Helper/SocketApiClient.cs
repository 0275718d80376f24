/*
 * Implements IApiClient by sending each method to the remote as an RPC call named after itself,
 * with its arguments, and returning the typed answer. Connect only checks the link through
 * IsConnection, and Dispose releases the RpcClient.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Message;
using ZALVIRIO.SCADA.Common.PublishSubscribe;
using ZALVIRIO.SCADA.SuperSocket.Rpc;

namespace ZALVIRIO.SCADA.NetService.Helper
{
    /// <summary>
    /// 通过 RPC 调用远程 SocketApiServer 的数据接口；连接在调用时建立
    /// </summary>
    public class SocketApiClient : IApiClient
    {
        /// <summary>
        /// The same timeout of 5000 is passed with every call.
        /// </summary>
        private const int Timeout = 5000;
        private readonly RpcClient _client;

        public SocketApiClient(string ip, int port)
        {
            _client = new RpcClient(ip, port, false);
        }

        public bool IsConnection()
        {
            return Call<bool>(nameof(IsConnection));
        }

        public bool Connect()
        {
            return IsConnection();
        }

        public int Subscribe(SubSetting setting)
        {
            return Call<int>(nameof(Subscribe), setting);
        }

        public bool UnSubscribe(int id)
        {
            return Call<bool>(nameof(UnSubscribe), id);
        }

        public SubscribedMessage GetSubscribedMessage(int id)
        {
            return Call<SubscribedMessage>(nameof(GetSubscribedMessage), id);
        }

        public string ReadInitAlarms()
        {
            return Call<string>(nameof(ReadInitAlarms));
        }

        public bool WriteValues(List<ValueMsg> values)
        {
            return Call<bool>(nameof(WriteValues), values);
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        private T Call<T>(string methodName, params object[] paras)
        {
            // nameof keeps each call's name equal to the method the remote answers: Subscribe, for
            // example, sends "Subscribe" with the setting as its only argument.
            return _client.Call<T>(new RpcPara { MethodName = methodName, Paras = paras }, Timeout);
        }
    }
}
