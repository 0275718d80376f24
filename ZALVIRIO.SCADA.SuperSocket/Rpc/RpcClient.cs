/*
 * Calls methods on an RpcServer over a SocketClient and matches replies to requests by id. Request
 * connects on demand, registers a TaskCompletionSource under a new id, sends the serialized
 * RpcPara, then blocks up to timeout until Client_MessageRecevied completes it. Client_Closed
 * fails all pending requests at once instead of letting each one wait out its timeout. Call
 * converts the JSON Data to T and records the outcome per method name for GetLastRequestResult;
 * any failure makes Call return default(T).
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.SuperSocket.Message;
using ZALVIRIO.SCADA.SuperSocket.Rpc.Enums;

namespace ZALVIRIO.SCADA.SuperSocket.Rpc
{
    /// <summary>
    /// RPC 客户端：按方法名调用 RpcServer 上的方法。可被多个线程同时使用
    /// </summary>
    public class RpcClient : IDisposable
    {
        private readonly SocketClient _client;
        /// <summary>
        /// Pending calls keyed by id; an entry lives only while Request is waiting for it.
        /// </summary>
        private readonly ConcurrentDictionary<int, TaskCompletionSource<Response<JToken>>> _requests = new ConcurrentDictionary<int, TaskCompletionSource<Response<JToken>>>();
        /// <summary>
        /// Last outcome per method name; when the same method is called concurrently, the last call
        /// to finish overwrites the others.
        /// </summary>
        private readonly ConcurrentDictionary<string, Response<object>> _lastResults = new ConcurrentDictionary<string, Response<object>>();
        /// <summary>
        /// Interlocked.Increment wraps past int.MaxValue, and ids only have to differ among calls
        /// pending at the same time.
        /// </summary>
        private int _lastId;

        /// <summary>
        /// autoConnect 为 true 时在后台保持连接；否则在调用时按需连接
        /// </summary>
        public RpcClient(string ip, int port, bool autoConnect)
        {
            _client = new SocketClient(new SocketClientConfig { Ip = ip, Port = port });
            _client.MessageRecevied += Client_MessageRecevied;
            _client.Closed += Client_Closed;
            if (autoConnect)
            {
                // Not awaited, so the constructor returns before the connection is made.
                _client.ConnectAsync();
            }
        }

        /// <summary>
        /// 调用远程方法，返回其结果；连接失败、超时或远程出错时返回 default，原因见 GetLastRequestResult
        /// </summary>
        public T Call<T>(RpcPara para, int timeout)
        {
            var response = Request(para, timeout);
            object data = null;
            if (response.IsSuccess)
            {
                try
                {
                    // If the JSON does not fit T, the conversion error turns the call into a
                    // failure carrying that message.
                    data = RpcJson.ToObject(response.Data, typeof(T));
                }
                catch (Exception e)
                {
                    response = Failed(e.Message);
                }
            }
            _lastResults[para.MethodName] = new Response<object> { IsSuccess = response.IsSuccess, Data = data, Error = response.Error };
            // Even on success a null Data gives default(T), because the is T test fails for null.
            return response.IsSuccess && data is T result ? result : default(T);
        }

        /// <summary>
        /// 该方法最近一次调用的结果；从未调用过时为 null
        /// </summary>
        public Response<object> GetLastRequestResult(string methodName)
        {
            Response<object> response;
            return _lastResults.TryGetValue(methodName, out response) ? response : null;
        }

        public void Dispose()
        {
            _client.DisConnect();
        }

        private Response<JToken> Request(RpcPara para, int timeout)
        {
            // The same timeout value is spent once on connecting and again on waiting for the
            // reply.
            if (!_client.Connected && !_client.Connect(timeout, CancellationToken.None))
            {
                return Failed("Connect to server failed");
            }
            int id = Interlocked.Increment(ref _lastId);
            // RunContinuationsAsynchronously keeps code awaiting this task off the receive thread
            // that calls TrySetResult.
            var request = new TaskCompletionSource<Response<JToken>>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Registered before sending, so a fast reply finds its entry.
            _requests[id] = request;
            try
            {
                if (!_client.Send(PackageType.Request, id, RpcJson.Serialize(para)))
                {
                    return Failed("Send to server failed");
                }
                // Wait blocks the calling thread. A reply that arrives after the timeout finds no
                // entry, because finally has removed it, and is dropped.
                return request.Task.Wait(timeout) ? request.Task.Result : Failed("Request timed out");
            }
            finally
            {
                _requests.TryRemove(id, out _);
            }
        }

        private void Client_MessageRecevied(object sender, MessageArgs e)
        {
            TaskCompletionSource<Response<JToken>> request;
            // Heartbeats, plain messages and replies to requests that are no longer pending are
            // ignored.
            if (e.AppMessage.Type != PackageType.Response || !_requests.TryGetValue(e.AppMessage.Id, out request))
            {
                return;
            }
            try
            {
                var obj = RpcJson.Parse(e.AppMessage.Datas);
                // A missing IsSuccess, or any value other than true, counts as failure.
                request.TrySetResult(new Response<JToken>
                {
                    IsSuccess = obj.Value<bool?>("IsSuccess") == true,
                    Data = obj["Data"],
                    Error = obj["Error"]?.ToObject<Error>() ?? new Error()
                });
            }
            catch (Exception exc)
            {
                // A malformed reply fails only its own call.
                request.TrySetResult(Failed(exc.Message));
            }
        }

        private void Client_Closed()
        {
            foreach (var request in _requests.Values)
            {
                // TrySetResult does nothing for requests that are already completed.
                request.TrySetResult(Failed("Connection closed"));
            }
        }

        private static Response<JToken> Failed(string message)
        {
            return new Response<JToken> { Error = new Error { Message = message } };
        }
    }
}
