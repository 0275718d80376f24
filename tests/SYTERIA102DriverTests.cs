/*
 * Tests a SYTERIA102 meter over TCP against a fake station on a background thread. The station
 * logs the control byte of every request. It acknowledges link resets and answers everything else
 * with one integrated-totals frame. The test checks the three tags' values and qualities and the
 * first three control bytes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IO.SYTERIA102;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;
using static Tests.IOTests;

namespace Tests
{
    public class SYTERIA102DriverTests
    {
        /// <summary>
        /// A 3-byte body (control plus a two-byte address) becomes a fixed frame starting with
        /// 0x10; any other body gets 0x68 L L 0x68. The checksum is the body sum truncated to one
        /// byte, and the frame ends with 0x16. Frame(0x00, 1, 0) gives 10 00 01 00 01 16.
        /// </summary>
        private static byte[] Frame(params byte[] body)
        {
            var head = body.Length == 3 ? new byte[] { 0x10 } : new byte[] { 0x68, (byte)body.Length, (byte)body.Length, 0x68 };
            return head.Concat(body).Concat(new[] { (byte)body.Sum(b => b), (byte)0x16 }).ToArray();
        }

        [Fact]
        public void AMeterOverATcpChannelGivesItsIntegratedTotalsToTheTags()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Concurrent because the station thread enqueues while the test thread counts and
            // reads.
            var controls = new ConcurrentQueue<byte>();
            // LongRunning gives the blocking read loop its own thread; the empty catch absorbs the
            // exception raised when Stop closes the socket.
            _ = Task.Factory.StartNew(() =>
            {
                try
                {
                    using var client = listener.AcceptTcpClient();
                    var stream = client.GetStream();
                    // Only 6-byte fixed frames are read, so each request must be a fixed frame,
                    // and request[1] is its control byte.
                    var request = new byte[6];
                    while (true)
                    {
                        // A low nibble of 0 (function 0) gets the fixed ACK. Any other function
                        // gets the long frame, where total 1 is the little-endian bytes 40 E2 01
                        // 00, which is 0x1E240 = 123456.
                        stream.ReadExactly(request);
                        controls.Enqueue(request[1]);
                        // Reset: ACK. Class 2 request: M_IT_TA_2 (type 2), COT 5, terminal 1, record 11;
                        // total 1 = 123456, total 2 with IV set, then the 5-byte end-of-period time.
                        stream.Write((request[1] & 0x0F) == 0 ? Frame(0x00, 1, 0)
                            : Frame(0x08, 1, 0, 2, 2, 5, 1, 0, 11, 1, 0x40, 0xE2, 0x01, 0x00, 0x00, 0x23, 2, 9, 0, 0, 0, 0x80, 0x89, 0, 0, 1, 1, 26));
                    }
                }
                catch (Exception) { }
            }, TaskCreationOptions.LongRunning);
            var meter = new SYTERIA102Device { Name = "E1" };
            meter.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port } });
            // Only T1 sets Cycle 100; the test assumes T2 and T3 are still filled from the same
            // replies.
            var total = new DoubleIOTag { Name = "T1", Address = new IOAddress { Register = "遥脉1", DataType = DataType.Double, Cycle = 100 } };
            var invalid = new DoubleIOTag { Name = "T2", Address = new IOAddress { Register = "遥脉2", DataType = DataType.Double } };
            var absent = new DoubleIOTag { Name = "T3", Address = new IOAddress { Register = "遥脉3", DataType = DataType.Double } };
            meter.IoTags.Add(total);
            meter.IoTags.Add(invalid);
            meter.IoTags.Add(absent);
            meter.Start();
            try
            {
                // Waits for at least three requests. 0x40 is the reset with function 0. 0x7B is
                // 0x40 + FCB 0x20 + FCV 0x10 + function 11. 0x5B is the same request with FCB
                // cleared.
                Assert.True(WaitFor(() => Equals(total.Value, 123456.0) && total.QualityStamp == (ushort)DataQuality.Good && controls.Count >= 3));
                // Total 2 is sent with its invalid flag set, and the reply holds no total 3.
                Assert.Equal((ushort)DataQuality.Bad, invalid.QualityStamp);
                Assert.Equal((ushort)DataQuality.Bad, absent.QualityStamp);
                // Link reset first, then class 2 requests with the frame count bit alternating from 1.
                Assert.Equal(new byte[] { 0x40, 0x7B, 0x5B }, controls.Take(3).ToArray());
            }
            finally
            {
                meter.Stop();
                listener.Stop();
            }
        }
    }
}
