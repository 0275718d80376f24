/*
 * Keeps an RPC connection to one gateway and exposes tag, subscription, alarm and status calls
 * over it. The constructor builds the RpcClient and starts a polling thread that asks the gateway
 * once a second whether it is connected, storing the answer in Connection. Every remote call goes
 * through ExecRemoteMethod, which attaches the token TokenHelper holds for this channel's
 * SessionId. Dispose clears the loop flag and disposes the client, so the polling thread ends
 * after its current pass and sets Connection to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.PublishSubscribe;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.GatewayConfig.Helper;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.SuperSocket.Rpc;
using ZALVIRIO.SCADA.SuperSocket.Rpc.Enums;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.GatewayConfig.Clients
{
    public class GatewaySocketChannel : IGatewayChannel, IDisposable
    {
        private readonly int timeout = 5000;

        public string IP { get; set; }
        public int Port { get; set; }
        internal RpcClient GatewayClient { get; set; }
        public string TokenId { get; private set; }

        private bool _connection = false;

        private bool _started = false;
        /// <summary>
        /// Written by the polling thread; the setter assigns only when the value changes and raises
        /// no notification.
        /// </summary>
        public bool Connection
        {
            get { return _connection; }
            set
            {
                if (value != _connection)
                {
                    _connection = value;
                }
            }
        }

        public string SessionId { get; private set; }

        public GatewaySocketChannel(string ip, int port)
        {
            // Host and port joined with a colon form the key under which TokenHelper stores this
            // gateway's token.
            SessionId = $"{ip}:{port}";
            _started = true;
            IP = ip;
            Port = port;
            GatewayClient = new RpcClient(IP, Port, false);
            // The thread is not marked as background, so it keeps running until Dispose clears
            // _started.
            Thread thread = new Thread(Scan);
            thread.Start();
        }

        private void Scan()
        {
            while (_started)
            {
                try
                {
                    var flag = this.ExecRemoteMethod<bool>("IsConnection", null, null, 10000);

                    // A false reply alone does not mark the link down: Connection is cleared only
                    // when the last IsConnection request also failed, so a successful call that
                    // answered false still counts as connected.
                    if (!flag && !GetLastRequestResult("IsConnection").IsSuccess)
                    {
                        Connection = false;
                    }
                    else
                    {
                        Connection = true;
                    }
                    Thread.Sleep(1000);

                }
                catch (Exception e)
                {
                    Logger.WarnException(e);
                    // After an exception the loop waits three seconds instead of one before
                    // polling again.
                    Thread.Sleep(3000);
                }
            }

            Connection = false;
        }

        public T ExecRemoteMethod<T>(string functionName, object[] paras = null, Dictionary<string, string> headers = null, int timeout = 5000)
        {
            if (headers == null)
            {
                headers = new Dictionary<string, string>();
            }
            // A TokenId the caller already supplied is kept; otherwise the stored token is added,
            // or an empty string when none is registered. The caller's dictionary is changed in
            // place.
            if (!headers.ContainsKey("TokenId"))
            {
                headers.Add("TokenId", TokenHelper.GetToken(SessionId));
            }


            return GatewayClient.Call<T>(new RpcPara()
            {
                MethodName = functionName,
                Paras = paras,
                Headers = headers
            }, timeout);
        }


        /// <summary>
        /// Write Value to Inner
        /// </summary> 
        /// <param name="item">Value Item</param>  
        /// <returns>InvokeResult</returns>
        public InvokeResult Write(ValueItem item)
        {
            var rs = new InvokeResult();
            var strRs = this.ExecRemoteMethod<string>("WriteTagValue", new object[] { item });
            if (strRs != null)
            {
                // Success means any semicolon-separated part equals TRUE ignoring case: "true;ok"
                // becomes "TRUE;OK", splits into TRUE and OK, and succeeds, while "false" fails
                // and its text is shown on the workbench.
                rs.IsSuccess = strRs.ToUpper().Split(';').Any(t => t == "TRUE");
                rs.Message = strRs;

                if (!rs.IsSuccess)
                {
                    //界面提示
                    ScadaWorkbenchManager.ShowMessage(rs.Message, null);

                }
            }
            else
            {
                // A null reply fails with no message and no workbench prompt.
                rs.IsSuccess = false;
            }
            return rs;
        }

        /// <summary>
        /// Read Value from Inner
        /// </summary>     
        /// <param name="tagNames">AccessPath or TagName</param>  
        /// <returns>Value Item</returns>
        public List<ValueItem> Read(List<string> tagNames)
        {
            // The list is sent as an array; a null list throws before any call is made.
            return this.ExecRemoteMethod<List<ValueItem>>("ReadTagValues", new object[] { tagNames.ToArray() });
        }
        /// <summary>
        /// 读取IO状态
        /// </summary>
        /// <param name="tagNames"></param>
        /// <returns></returns>
        public List<object> ReadIO(List<string> tagNames)
        {
            return this.ExecRemoteMethod<List<object>>("ReadIOTags", new object[] { tagNames.ToArray() });
        }

        /// <summary>
        /// Subscribe Tag
        /// </summary>
        /// <param name="subscribeSetting">SubscribeSetting</param>  
        /// <returns>SubscribedMessage</returns>
        public int Subscribe(SubSetting subscribeSetting)
        {
            return this.ExecRemoteMethod<int>("Subscribe", new object[] { subscribeSetting });
        }

        /// <summary>
        /// UnSubscribe Tag
        /// </summary>
        /// <param name="id">ID</param>
        public bool UnSubscribe(int id)
        {
            return this.ExecRemoteMethod<bool>("UnSubscribe", new object[] { id });
        }

        /// <summary>
        /// 获取订阅变量
        /// </summary> 
        /// <param name="id">订阅变量的Id</param>
        /// <returns>订阅Message</returns>
        public SubscribedMessage GetSubscribedMessage(int id)
        {
            return this.ExecRemoteMethod<SubscribedMessage>("GetSubscribedMessage", new object[] { id });
        }

        /// <summary>
        /// 调用确认报警
        /// </summary> 
        /// <returns>bool</returns>
        public bool AckedAlarm(Dictionary<string, Object> keyValues)
        {
            return this.ExecRemoteMethod<bool>("AckedAlarm", new object[] { keyValues });
        }

        /// <summary>
        /// 获取网关状态信息
        /// </summary>
        /// <returns></returns>
        public GatewayRunStateInfo GetGateWayStateInfo()
        {
            // Uses a fifteen-second timeout instead of the default five seconds.
            return this.ExecRemoteMethod<GatewayRunStateInfo>("GetGateWayInfo", null, null, timeout: 15000);
        }

        /// <summary>
        /// 读取变量的属性
        /// </summary>
        /// <param name="path"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public ValueItem ReadProperty(string path, string propertyName)
        {
            // Both arguments travel as one query-style string, so path A.B and property Desc give
            // "path=A.B&propertyName=Desc"; the values are not escaped.
            return this.ExecRemoteMethod<ValueItem>("ReadProperty", new object[] { $"path={path}&propertyName={propertyName}" });
        }

        public void Dispose()
        {
           // The flag is cleared before the client is disposed so the polling loop stops; a poll
           // already in flight may still fail and be logged.
           _started = false;
            GatewayClient?.Dispose();
        }

        public ZALVIRIO.SCADA.SuperSocket.Rpc.Response<object> GetLastRequestResult(string methodName)
        {
            // Scan uses this to tell a failed IsConnection request from a successful one that
            // returned false.
            return GatewayClient.GetLastRequestResult(methodName);
        }
    }
}
