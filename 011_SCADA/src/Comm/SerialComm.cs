/*
 * Serial link that opens its port on first use and reopens it after any error. ReadBytes holds a
 * lock, discards stale input, writes the command through SendBytes, then polls the port every 5
 * ms. It returns as soon as the ResponseInfo reports a whole frame, or returns null once
 * RespondTimeOut has passed. Simulated and Pause make every call return false or null without
 * touching the port, and the class itself never raises DataReceived.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace SCADA.Comm
{
    /// <summary>
    /// 串口通讯. The port is opened on first use and again after an error; each ReadBytes writes
    /// the command and collects bytes until its ResponseInfo sees a whole reply.
    /// </summary>
    [DisplayName("串口")]
    [Description("采用串口(RS232/RS485)通信通道")]
    public class SerialComm : IComm
    {
        private readonly SerialPort serialPort;
        /// <summary>
        /// Serialises ReadBytes calls so the command and reply of one call cannot interleave with
        /// another's.
        /// </summary>
        private readonly object readLock = new object();
        private bool isPaused;

        public SerialComm(string portName, int baudRate = 9600, int dataBits = 8, Parity parity = Parity.None, StopBits stopBits = StopBits.One)
        {
            serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
        }

        public bool Simulated { get; set; }

        public ConnectStates ConnectState { get; private set; }

        public string CommInfo
        {
            get { return $"{serialPort.PortName},{serialPort.BaudRate},{serialPort.DataBits},{serialPort.Parity},{serialPort.StopBits}"; }
        }

        public List<ResponseInfo> ResponseInfos { get; } = new List<ResponseInfo>();

        /// <summary>
        /// 响应超时(ms)
        /// </summary>
        public int RespondTimeOut { get; set; } = 2000;

        public event EventHandler Connected;

        /// <summary>
        /// Serial devices are polled through ReadBytes; nothing arrives unasked.
        /// </summary>
        public event EventHandler<DataReceivedEventArg> DataReceived;

        /// <summary>
        /// Returns true at once for an open port, so Connected fires only when a closed port is
        /// freshly opened.
        /// </summary>
        private bool Open()
        {
            if (serialPort.IsOpen)
            {
                return true;
            }
            try
            {
                serialPort.Open();
                ConnectState = ConnectStates.Connected;
                Connected?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                ScadaExtersion.PrintDebugLine($"{CommInfo} {ex.Message}");
                ConnectState = ConnectStates.UnConnect;
                return false;
            }
        }

        /// <summary>
        /// Errors from the port are swallowed, so the state always ends as UnConnect and Dispose
        /// can still go on to dispose the port.
        /// </summary>
        private void Close()
        {
            try
            {
                serialPort.Close();
            }
            catch (Exception)
            {
            }
            ConnectState = ConnectStates.UnConnect;
        }

        public bool SendBytes(IEnumerable<byte> bytes)
        {
            // Open runs before every write, which reopens a port that an earlier error closed.
            if (Simulated || isPaused || !Open())
            {
                return false;
            }
            try
            {
                var data = bytes.ToArray();
                serialPort.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception ex)
            {
                ScadaExtersion.PrintDebugLine($"{CommInfo} {ex.Message}");
                Close();
                return false;
            }
        }

        public List<byte> ReadBytes(IEnumerable<byte> cmd, ResponseInfo responseInfo)
        {
            // Falls back from the argument to the first template, then to UnKnown, which takes the
            // first non-empty chunk received as the whole reply.
            var response = responseInfo ?? ResponseInfos.FirstOrDefault() ?? new ResponseInfo(ResponseType.UnKnown);
            lock (readLock)
            {
                if (Simulated || isPaused || !Open())
                {
                    return null;
                }
                var buffer = new List<byte>();
                try
                {
                    // Drops leftover bytes, such as a late reply to an earlier timed-out call, so
                    // they are not read as this answer.
                    serialPort.DiscardInBuffer();
                    if (!SendBytes(cmd))
                    {
                        return null;
                    }
                    // With the default 2000, polling stops about 2 s after the command was
                    // written.
                    var deadline = DateTime.UtcNow.AddMilliseconds(RespondTimeOut);
                    while (DateTime.UtcNow < deadline)
                    {
                        int count = serialPort.BytesToRead;
                        if (count == 0)
                        {
                            Thread.Sleep(5);
                            continue;
                        }
                        var data = new byte[count];
                        // Read may return fewer bytes than requested, so only count bytes are
                        // kept.
                        count = serialPort.Read(data, 0, count);
                        buffer.AddRange(data.Take(count));
                        response.ReceiveBuffer = buffer;
                        // For LengthAndUnknownLength with Length 3 and a header giving 5, the
                        // reply needs 8 bytes; if 10 have arrived, the first 8 are returned and
                        // the rest are dropped.
                        if (response.CheckResponseInfo(1, out int length))
                        {
                            return buffer.GetRange(0, length);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ScadaExtersion.PrintDebugLine($"{CommInfo} {ex.Message}");
                    Close();
                }
                finally
                {
                    // Clears the template's buffer because the same template is reused by later
                    // calls.
                    response.ReceiveBuffer = null;
                }
                return null;
            }
        }

        public void Pause()
        {
            isPaused = true;
        }

        public void Resume()
        {
            isPaused = false;
        }

        public void Dispose()
        {
            Close();
            serialPort.Dispose();
        }
    }
}
