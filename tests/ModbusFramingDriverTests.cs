/*
 * Runs the Modbus device over TCP in both RTU and ASCII framing against a loopback server. The
 * server holds one register value for 40001 and answers any other address with exception 2. It
 * logs each raw request, strips the checksum, answers reads with the register and echoes writes
 * after storing their value. The test checks the first request byte for byte, then writes 300 and
 * waits until the server holds it and the tag reads it back Good.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IO.Modbus;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;

namespace Tests
{
    public class ModbusFramingDriverTests
    {
        /// <summary>
        /// The first request is the protocol's own example, read one word at 40001 of unit 1: in RTU its CRC 0x840A
        /// goes high byte first as configured, in ASCII its LRC is FB. The peer answers 40002 with exception 2.
        /// </summary>
        [Theory]
        [InlineData(ProtocolFormat.RTUOverTCP, "0103000000010A84")]
        [InlineData(ProtocolFormat.ASCII, ":010300000001FB\r\n")]
        public void AModbusDeviceReadsAndWritesInRtuAndAsciiFramesOverTcp(ProtocolFormat format, string firstRequest)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new ConcurrentQueue<string>();
            var reg = 0x1234;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    using var client = listener.AcceptTcpClient();
                    var s = client.GetStream();
                    while (true)
                    {
                        byte[] req;
                        if (format == ProtocolFormat.ASCII)
                        {
                            var line = new StringBuilder();
                            // An ASCII request ends at LF, which is not kept, so LF is added back
                            // before logging to match the expected text.
                            for (int c = s.ReadByte(); c >= 0 && c != '\n'; c = s.ReadByte()) line.Append((char)c);
                            requests.Enqueue(line + "\n");
                            // The hex between ':' and CR LF is decoded, and its last byte, the
                            // LRC, is dropped.
                            req = Convert.FromHexString(line.ToString().Trim(':', '\r', '\n'))[..^1];
                        }
                        else
                        {
                            req = new byte[8]; // read 03 and write 06 requests are both eight bytes
                            s.ReadExactly(req);
                            requests.Enqueue(Convert.ToHexString(req));
                            // The last two bytes are the CRC.
                            req = req[..^2];
                        }
                        // Function 6 carries the new value in bytes 4 and 5, high byte first, so
                        // 300 arrives as 01 2C.
                        if (req[1] == 6) reg = req[4] << 8 | req[5];
                        // A nonzero low address byte means 40002 (offset 1) and is answered with
                        // exception 2 to function 3; a write is echoed; a read returns the
                        // register as two bytes.
                        var reply = req[3] != 0 ? new byte[] { 1, 0x83, 2 } : req[1] == 6 ? req : new byte[] { 1, 3, 2, (byte)(reg >> 8), (byte)reg };
                        s.Write(format == ProtocolFormat.ASCII
                            ? Encoding.ASCII.GetBytes(":" + Convert.ToHexString(reply) + ((byte)-reply.Sum(b => b)).ToString("X2") + "\r\n")
                            : reply.Concat(Crc(reply)).ToArray());
                    }
                }
                catch (Exception) { }
            }, TaskCreationOptions.LongRunning);
            var device = new ModbusDevice { Name = "Plc1", ProtocolConfig = new ModbusConfig { ProtocolFormat = format, CRCFormat = CRCFormat.HighFirst } };
            device.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port } });
            var word = new Int16IOTag { Name = "W", Address = new IOAddress { Register = "40001", DataType = DataType.Int16 } };
            var refused = new Int16IOTag { Name = "X", Address = new IOAddress { Register = "40002", DataType = DataType.Int16 } };
            device.IoTags.Add(word);
            device.IoTags.Add(refused);
            device.Start();
            try
            {
                // Both tags must settle: 0x1234 from the register, and Bad quality from the
                // exception.
                Assert.True(SpinWait.SpinUntil(() => Equals(word.Value, (short)0x1234) && refused.QualityStamp == (ushort)DataQuality.Bad, 8000));
                // The first logged request is the 40001 read, in its wire form.
                Assert.Equal(firstRequest, requests.First());
                word.Value = 300;
                Assert.True(SpinWait.SpinUntil(() => reg == 300 && Equals(word.Value, (short)300) && word.QualityStamp == (ushort)DataQuality.Good, 8000));
            }
            finally
            {
                device.Stop();
                listener.Stop();
            }
        }

        /// <summary>
        /// CRC-16 with initial value 0xFFFF and the reflected polynomial 0xA001, returned high byte
        /// first to match CRCFormat.HighFirst.
        /// </summary>
        private static byte[] Crc(byte[] bytes)
        {
            int crc = 0xFFFF;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
            }
            return new[] { (byte)(crc >> 8), (byte)crc };
        }
    }
}
