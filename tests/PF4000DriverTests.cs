/*
 * Tests the tightening controller device against a loopback peer that speaks NUL-terminated ASCII
 * messages with a 20-character header. The peer answers the start message and the result
 * subscription, pushing a prepared result right after accepting the subscription, and logs every
 * MID it receives. The test builds that result from numbered fields and waits until the mapped
 * tags carry its values. It also checks that an unmapped tag name turns Bad, and expects the
 * device to send 0001 and then 0060 and to acknowledge the result with 0062.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IO.PF4000;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;
using static Tests.IOTests;

namespace Tests
{
    public class PF4000DriverTests
    {
        /// <summary>
        /// The header is 20 characters: a four-digit total length, the MID, revision 001 and nine
        /// spaces, so Message("9999") is "00209999001" followed by nine spaces.
        /// </summary>
        private static string Message(string mid, string data = "")
            => (20 + data.Length).ToString("D4") + mid + "001" + new string(' ', 9) + data;

        /// <summary>
        /// An Open Protocol controller on loopback: answers MID 0001 with 0002 and the result
        /// subscription 0060 with 0005, then sends one MID 0061 (revision 1); echoes every 9999 and
        /// logs the MIDs it receives.
        /// </summary>
        private sealed class ControllerPeer : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public ControllerPeer(string result)
            {
                _listener.Start();
                Task.Factory.StartNew(() =>
                {
                    // Every connection is served, so a device that reconnects finds the controller again.
                    while (true)
                    {
                        var client = _listener.AcceptTcpClient();
                        // Each connection runs on its own task, so the accept loop goes straight
                        // back to waiting.
                        Task.Factory.StartNew(() => Serve(client, result), TaskCreationOptions.LongRunning);
                    }
                }, TaskCreationOptions.LongRunning);
            }

            private void Serve(TcpClient connection, string result)
            {
                try
                {
                    using var client = connection;
                    var stream = client.GetStream();
                    var message = new StringBuilder();
                    for (int b; (b = stream.ReadByte()) >= 0;)
                    {
                        // NUL ends a message and is not kept.
                        if (b != 0)
                        {
                            message.Append((char)b);
                            continue;
                        }
                        // Characters 4 to 7 of the header are the MID.
                        var mid = message.ToString().Substring(4, 4);
                        message.Clear();
                        Log.Enqueue(mid);
                        var reply = mid == "0001" ? Message("0002", "010001020103" + "PF4000".PadRight(25))
                            : mid == "0060" ? Message("0005", "0060") + "\0" + result
                            : mid == "9999" ? Message("9999") : null;
                        if (reply != null)
                            stream.Write(Encoding.ASCII.GetBytes(reply + "\0"));
                    }
                }
                catch (Exception) { }
            }

            public void Dispose() => _listener.Stop();
        }

        [Fact]
        public void ASubscribedTighteningResultSetsTheTagsAndIsAcknowledged()
        {
            var fields = new[]
            {
                "0001", "01", "PF4000".PadRight(25), "VIN123".PadRight(25), "00", "005", "0010", "0003", "1", "1", "0",
                "001000", "002000", "001500", "001534", "00030", "00090", "00060", "00072",
                "2026-12-14:06:35:28", "2026-12-01:08:00:00", "0", "0000004711"
            };
            // Each field gets its two-digit number, 01 to 23, in front of it.
            var result = Message("0061", string.Concat(fields.Select((f, i) => (i + 1).ToString("D2") + f))) + "\0";
            // 165 characters of field values, 46 of field numbers and the 20-character header make
            // 231, and the NUL makes one more.
            Assert.Equal(231 + 1, result.Length);
            using var peer = new ControllerPeer(result);
            var device = new PF4000Device { Name = "Tool1", FaultConfig = new FaultConfig { RetryInterval = 1 } };
            device.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = peer.Port } });
            var torque = Tag<DoubleIOTag>("T", "Torque", DataType.Double);
            var angle = Tag<Int32IOTag>("A", "Angle", DataType.Int32);
            var status = Tag<BoolIOTag>("S", "TighteningStatus", DataType.Bool);
            var angleStatus = Tag<Int16IOTag>("AS", "AngleStatus", DataType.Int16);
            var vin = Tag<StringIOTag>("V", "VINNumber", DataType.String);
            var time = Tag<DateTimeIOTag>("TS", "TimeStamp", DataType.DateTime);
            var unknown = Tag<Int16IOTag>("X", "Pressure", DataType.Int16);
            foreach (var tag in new IIOTag[] { torque, angle, status, angleStatus, vin, time, unknown })
                device.IoTags.Add(tag);
            // The tag starts Good, so the Bad state of the unknown name must come from the driver.
            unknown.UpdateValue(1, (ushort)DataQuality.Good);
            device.Start();
            try
            {
                // Field 14, 001534, is read in hundredths as 15.34; field 19, 00072, gives angle
                // 72; field 09, 1, sets the status true.
                Assert.True(WaitFor(() => Equals(torque.Value, 15.34) && Equals(angle.Value, 72) && Equals(status.Value, true)
                    && unknown.QualityStamp == (ushort)DataQuality.Bad));
                // Field 11 is 0.
                Assert.Equal((short)0, angleStatus.Value);
                // The VIN field is padded to 25 characters, and the tag holds it trimmed.
                Assert.Equal("VIN123", vin.Value);
                // The first timestamp field, field 20, becomes the tag's DateTime.
                Assert.Equal(new DateTime(2026, 12, 14, 6, 35, 28), time.Value);
                Assert.True(WaitFor(() => peer.Log.Contains("0062")));
                // The start message comes before the subscription.
                Assert.Equal(new[] { "0001", "0060" }, peer.Log.Take(2));
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
