using System;
using System.Collections.Generic;

namespace SCADA.Comm
{
    /// <summary>
    /// 0:Unknow, 1:Connected, 2:UnConnected
    /// </summary>
    public enum ConnectStates
    {
        Unknow = 0,
        Connected = 1,
        UnConnect = 2,
    }

    /// <summary>
    /// A link a driver talks through: TCP, UDP, serial or virtual.
    /// </summary>
    public interface IComm : IDisposable
    {
        /// <summary>
        /// 模拟运行时不做任何实际通讯
        /// </summary>
        bool Simulated { get; set; }

        ConnectStates ConnectState { get; }

        /// <summary>
        /// 通讯信息,如 IP:端口 或 串口参数
        /// </summary>
        string CommInfo { get; }

        /// <summary>
        /// How bytes that arrive unasked are cut into frames for DataReceived.
        /// </summary>
        List<ResponseInfo> ResponseInfos { get; }

        event EventHandler Connected;

        /// <summary>
        /// A frame that arrived while no ReadBytes was waiting for a reply.
        /// </summary>
        event EventHandler<DataReceivedEventArg> DataReceived;

        void Pause();

        void Resume();

        bool SendBytes(IEnumerable<byte> bytes);

        /// <summary>
        /// Sends cmd and returns the whole reply as responseInfo frames it, or null on failure or
        /// when no complete reply came within the response time-out.
        /// </summary>
        List<byte> ReadBytes(IEnumerable<byte> cmd, ResponseInfo responseInfo);
    }

    public class DataReceivedEventArg : EventArgs
    {
        /// <summary>
        /// The link or server session the frame came from.
        /// </summary>
        public object Comm { get; set; }

        public List<byte> ReceivedData { get; set; }

        /// <summary>
        /// The template that cut the frame; null when the link has none.
        /// </summary>
        public ResponseInfo ResponseInfo { get; set; }
    }

    public class BeginDataReceiveEventArg : EventArgs
    {
    }

    public class ConnectStateChangedEventArgs : EventArgs
    {
        public ConnectStates OldState { get; set; }

        public ConnectStates ConnectState { get; set; }
    }
}
