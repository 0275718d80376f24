/*
 * Tests HaasDevice over a network channel against HaasPeer, a loopback listener that answers query
 * lines from a fixed table. Device builds the device with one NetChannel to the peer's port and
 * the given tags. Each test starts the device, waits with WaitFor until the tags show the expected
 * values or qualities, and stops it in finally. The first test traces how answers are split into
 * tag values; the second shows how INVALID and UNKNOWN replies turn tags Bad.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IO.CNC.Haas;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;
using static Tests.IOTests;

namespace Tests
{
    public class HaasDriverTests
    {
        /// <summary>
        /// A Haas control's Ethernet port on loopback: answers each "?Q..." line from its table
        /// (anything else "UNKNOWN") framed in STX/ETB, followed by CR LF and the ">" prompt.
        /// </summary>
        private sealed class HaasPeer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose the port, which is read back through Port after Start.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public HaasPeer(Dictionary<string, string> answers)
            {
                _listener.Start();
                // Serves a single connection on a long-running task. Once that client is gone, the
                // peer accepts no other.
                Task.Factory.StartNew(() =>
                {
                    // Stopping the listener or closing the connection throws out of the accept or
                    // the read; the exception only ends the task.
                    try
                    {
                        using var client = _listener.AcceptTcpClient();
                        var stream = client.GetStream();
                        var line = new StringBuilder();
                        // Reads byte by byte: CR is dropped, LF ends the query, and any other byte
                        // is appended to it.
                        for (int b; (b = stream.ReadByte()) >= 0;)
                        {
                            if (b == '\r')
                                continue;
                            if (b != '\n')
                            {
                                line.Append((char)b);
                                continue;
                            }
                            var answer = answers.TryGetValue(line.ToString(), out var a) ? a : "UNKNOWN";
                            line.Clear();
                            stream.Write(Encoding.ASCII.GetBytes("\x02" + answer + "\x17\r\n>"));
                        }
                    }
                    catch (Exception) { }
                }, TaskCreationOptions.LongRunning);
            }

            public void Dispose() => _listener.Stop();
        }

        private static HaasDevice Device(int port, params IIOTag[] tags)
        {
            var device = new HaasDevice { Name = "VF2", ProtocolConfig = new HaasConfig { CommunicationModel = HaasCommunicationModel.Net } };
            device.Channels.Add(new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = port } });
            foreach (var tag in tags)
                device.IoTags.Add(tag);
            return device;
        }

        [Fact]
        public void StatusPartCountAndAMacroVariableReachTheTags()
        {
            using var peer = new HaasPeer(new Dictionary<string, string>
            {
                ["?Q500"] = "PROGRAM, O00110, IDLE, PARTS, 5393",
                ["?Q402"] = "M30 #1, 553",
                ["?Q300"] = "P.O. TIME, 00027:50:59",
                ["?Q600 3027"] = "MACRO, 3027, 1200.000000",
                ["?Q600 801"] = "MACRO, 801, 333.500000"
            });
            var status = Tag<StringIOTag>("S", "Status", DataType.String);
            var program = Tag<StringIOTag>("P", "CurrentProgram", DataType.String);
            var parts = Tag<Int32IOTag>("N", "PartCount", DataType.Int32);
            var powerOn = Tag<Int32IOTag>("T", "PowerOnTime", DataType.Int32);
            var spindle = Tag<Int32IOTag>("RPM", "ActSpindleSpeed", DataType.Int32);
            var macro = Tag<DoubleIOTag>("M", "#801", DataType.Double);
            var device = Device(peer.Port, status, program, parts, powerOn, spindle, macro);
            device.Start();
            try
            {
                // The part count 553 comes from ?Q402, not from the 5393 in the ?Q500 line, and
                // the #801 tag is read from ?Q600 801.
                Assert.True(WaitFor(() => Equals(status.Value, "IDLE") && Equals(parts.Value, 553) && Equals(macro.Value, 333.5)));
                Assert.Equal("O00110", program.Value);
                // ?Q300's 00027:50:59 is read as hours, minutes and seconds: 27*3600 + 50*60 + 59
                // = 100259 seconds.
                Assert.Equal(27 * 3600 + 50 * 60 + 59, powerOn.Value);
                // The spindle speed is macro 3027's value, 1200.000000, taken as an integer.
                Assert.Equal(1200, spindle.Value);
                Assert.Equal((ushort)DataQuality.Good, macro.QualityStamp);
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public void AnInvalidAnswerOrAnUnknownPointGivesBad()
        {
            using var peer = new HaasPeer(new Dictionary<string, string>
            {
                ["?Q402"] = "M30 #1, 7",
                ["?Q600 99999"] = "INVALID"
            });
            var parts = Tag<Int32IOTag>("N", "PartCount", DataType.Int32);
            var invalid = Tag<DoubleIOTag>("M", "99999", DataType.Double);
            var unknown = Tag<DoubleIOTag>("F", "ActFeedRate", DataType.Double);
            var device = Device(peer.Port, parts, invalid, unknown);
            // Both tags start Good, so a Bad quality can only come from the device's polls.
            invalid.UpdateValue(1.0, (ushort)DataQuality.Good);
            unknown.UpdateValue(1.0, (ushort)DataQuality.Good);
            device.Start();
            try
            {
                // The peer answers INVALID to ?Q600 99999 and UNKNOWN to any query not in its
                // table. Both tags must end Bad while parts still reads 7.
                Assert.True(WaitFor(() => Equals(parts.Value, 7) && invalid.QualityStamp == (ushort)DataQuality.Bad
                    && unknown.QualityStamp == (ushort)DataQuality.Bad));
                Assert.Equal((ushort)DataQuality.Good, parts.QualityStamp);
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
