/*
 * Serves RPC requests that arrive through SocketServer by reflecting on the service object. Each
 * Request package is handled on a thread-pool task, and the Response goes back under the same id.
 * Invoke parses the JSON and picks the first public instance method with the requested name whose
 * parameter counts fit. It converts each argument to its parameter type, invokes the method and
 * serializes a Response. Failures become IsSuccess false with a message, so the client receives a
 * reply rather than an exception. CurrentRequest shows the running call to the service method on
 * that thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.SuperSocket.Message;
using ZALVIRIO.SCADA.SuperSocket.Rpc.Enums;
using ZALVIRIO.SCADA.SuperSocket.Server;

namespace ZALVIRIO.SCADA.SuperSocket.Rpc
{
    /// <summary>
    /// RPC 服务端：RpcClient 按名称调用 service 的公共实例方法，参数按方法的参数类型还原
    /// </summary>
    public class RpcServer : SocketServer
    {
        /// <summary>
        /// 方法不存在时 Error.Message 含有的文字
        /// </summary>
        public const string MethodNotFound = "Method is not found";

        /// <summary>
        /// ThreadStatic, so concurrent calls on different pool threads each see their own request.
        /// </summary>
        [ThreadStatic]
        private static RpcPara _currentRequest;

        private readonly object _service;

        public RpcServer(SocketServerConfig config, object service) : base(config)
        {
            _service = service;
        }

        /// <summary>
        /// 当前线程正在执行的调用（含 Headers，如 TokenId），供服务方法读取
        /// </summary>
        public static RpcPara CurrentRequest
        {
            get { return _currentRequest; }
        }

        protected override void OnMessageReceived(SocketSession session, AppMessage message)
        {
            if (message.Type == PackageType.Request)
            {
                // The reply is sent from the task; other package types are ignored here.
                Task.Run(() => session.Send(PackageType.Response, message.Id, Invoke(message.Datas)));
            }
        }

        private byte[] Invoke(byte[] datas)
        {
            var response = new Response<object>();
            try
            {
                var request = RpcJson.Parse(datas);
                var para = new RpcPara
                {
                    MethodName = request.Value<string>("MethodName"),
                    Headers = request["Headers"]?.ToObject<Dictionary<string, string>>()
                };
                var args = request["Paras"] as JArray ?? new JArray();
                // A method fits when it has at least as many parameters as there are arguments and
                // no more required parameters than that. Overloads are not ranked: two arguments
                // fit both M(int a, int b) and M(string s, string t = null), and whichever
                // reflection lists first wins.
                var method = _service.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == para.MethodName && m.DeclaringType != typeof(object)
                        && m.GetParameters().Length >= args.Count && m.GetParameters().Count(p => !p.IsOptional) <= args.Count);
                if (method == null)
                {
                    response.Error.Message = MethodNotFound + ": " + para.MethodName;
                    return RpcJson.Serialize(response);
                }
                var parameters = method.GetParameters();
                // Trailing arguments that were not sent take the parameter's DefaultValue.
                para.Paras = parameters.Select((p, i) => i < args.Count ? RpcJson.ToObject(args[i], p.ParameterType) : p.DefaultValue).ToArray();
                _currentRequest = para;
                response.Data = method.Invoke(_service, para.Paras);
                response.IsSuccess = true;
                return RpcJson.Serialize(response);
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the exception thrown inside the service method, so the client sees that
                // method's own message.
                response.Error.Message = e.InnerException?.Message;
            }
            catch (Exception e)
            {
                response.Error.Message = e.Message;
            }
            finally
            {
                // Cleared in finally, so the pool thread does not keep this request for later
                // work.
                _currentRequest = null;
            }
            response.IsSuccess = false;
            response.Data = null;
            return RpcJson.Serialize(response);
        }
    }
}
