/*
 * Describes a serial-port channel whose parameters live in LocalConfig; the defaults are 9600
 * baud, no parity, 8 data bits and one stop bit.
 */
using System.IO.Ports;

namespace ZALVIRIO.SCADA.IOCore.Channel.Serial
{
    /// <summary>
    /// 串口通道：LocalConfig 为串口参数（通道界面编辑的那一份）
    /// </summary>
    public class SerialChannel : Channel
    {
        public override string SharedKey()
        {
            // The key is the port settings text, such as "COM1,9600,None,8,One"; handshake, DTR
            // and RTS are not part of it, so channels that differ only in those get the same key.
            return LocalConfig?.ToString() ?? Name;
        }
    }

    /// <summary>
    /// 串口参数
    /// </summary>
    public class SerialConfig : ChannelConfig
    {
        public string ComPort { get; set; }

        public int BaudRate { get; set; } = 9600;

        public Parity Parity { get; set; }

        public int DataBits { get; set; } = 8;

        public StopBits StopBits { get; set; } = StopBits.One;

        public Handshake Handshake { get; set; }

        public bool DtrEnable { get; set; }

        public bool RtsEnable { get; set; }

        public override string ToString()
        {
            return ComPort + "," + BaudRate + "," + Parity + "," + DataBits + "," + StopBits;
        }
    }
}
