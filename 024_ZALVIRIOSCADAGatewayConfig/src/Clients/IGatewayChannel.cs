using System;
using System.Collections.Generic;
using System.Linq;

using ZALVIRIO.SCADA.SuperSocket.Rpc;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.Common.PublishSubscribe;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;

namespace ZALVIRIO.SCADA.GatewayConfig.Clients
{
    /// <summary>
    /// Contract between the configuration tool and one gateway server. IP and Port locate the
    /// server, Connection reports whether the link is up, and every call goes through this single
    /// channel. It is disposable, so callers release the connection by disposing it.
    /// </summary>
    public interface IGatewayChannel : IDisposable
    {
        // <summary>
        //本地服务器IP
        // </summary>
        string IP { get; set; }

        // <summary>
        // 本地服务器端口
        // </summary>
        int Port { get; set; }

        // <summary>
        // Get connection state
        // </summary>
        bool Connection { get; }

        // <summary>
        // Get session id
        // </summary>
        string SessionId { get;}

        // <summary>
        // Get last request result.
        // </summary>
        Response<object> GetLastRequestResult(string methodName);

        // <summary>
        // Execute a remote method with paras.
        // </summary>
        T ExecRemoteMethod<T>(string functionName, object[] paras = null, Dictionary<string, string> headers = null, int timeout = 5 * 1000);

        // <summary>
        // Write a value item to the server.
        // </summary>
        InvokeResult Write(ValueItem item);

        // <summary>
        // Read the values of tagname list.
        // </summary>
        List<ValueItem> Read(List<string> tagNames);

        // <summary>
        // Read the io address of tag from the server.
        // </summary>
        List<object> ReadIO(List<string> tagNames);

        // <summary>
        // Subscribe the value changed event.
        // </summary>
        // <returns>return a subscribe id</returns>
        int Subscribe(SubSetting subscribeSetting);

        // <summary>
        // Unsubscribe the value changed event with the subscribe id.
        // </summary>
        // <returns>if unsubscribe correctly return true and vice.</returns>
        bool UnSubscribe(int id);

        // <summary>
        // Get sunscribed messagefrom servers.
        // </summary>
        SubscribedMessage GetSubscribedMessage(int id);

        // <summary>
        // Acknewegde alarm
        // </summary>
        bool AckedAlarm(Dictionary<string, object> keyValues);

        /// <summary>
        /// Get GateWay Statetime Info
        /// </summary>
        /// <returns> GateWay Run State Info </returns>
        GatewayRunStateInfo GetGateWayStateInfo();

        // <summary>
        // Read information from server. 
        // </summary>
        ValueItem ReadProperty(string path, string propertyName);
    }
}
