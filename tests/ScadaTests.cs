/*
 * Drives the SCADA library's device drivers and transports against loopback peers built in the
 * tests. ModbusPeer is a small Modbus TCP server over one shared address-to-value dictionary, and
 * it logs each request. The AH500 tests read, write and poll through it, while the DL/T 645 and
 * IEC 104 tests accept the driver's socket themselves and write hand-built frames. The remaining
 * tests cover three things: TcpServer handing a connection from a known remote port to its
 * TcpServerComm while framing other clients itself, UdpComm and VirtualComm, and ResponseInfo
 * length framing. Drivers poll on their own threads, so results are awaited with WaitFor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SCADA;
using SCADA.Comm;
using SCADA.Drive;
using SCADA.Drive.DL;
using SCADA.Drive.Delta;
using Xunit;

namespace Tests
{
    /// <summary>A Modbus TCP device on loopback: one register map for bits and words, a log of requests.</summary>
    sealed class ModbusPeer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> clients = new List<TcpClient>();
        /// <summary>
        /// One dictionary serves as both bit and register space. Coils written by function 5 or 15
        /// hold 0 or 1, words written by 6 or 16 hold signed 16-bit values, and unset addresses
        /// read as 0.
        /// </summary>
        public ConcurrentDictionary<int, int> Regs { get; } = new ConcurrentDictionary<int, int>();
        /// <summary>
        /// Each handled request is logged as function code, start address and item count, including
        /// requests that get an exception reply.
        /// </summary>
        public ConcurrentQueue<(int Fc, int Address, int Count)> Log { get; } = new ConcurrentQueue<(int, int, int)>();
        public int Port { get; }

        /// <summary>
        /// The constructor binds port 0 so the system picks a free port, then accepts clients on a
        /// pool thread. Each client is served by its own task until its socket fails.
        /// </summary>
        public ModbusPeer()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        var client = await listener.AcceptTcpClientAsync();
                        // Clients are kept under lock so that Dispose can close them, which ends
                        // their Serve loops with an exception.
                        lock (clients) clients.Add(client);
                        _ = Task.Run(() => Serve(client.GetStream()));
                    }
                }
                catch (Exception) { }
            });
        }

        private void Serve(NetworkStream s)
        {
            try
            {
                // This is the 7-byte Modbus TCP header: transaction id, protocol id, length, unit
                // id.
                var head = new byte[7];
                while (true)
                {
                    s.ReadExactly(head);
                    // The header length counts the unit id plus the PDU, so the PDU is one byte
                    // shorter. For example, a length of 6 leaves a 5-byte read request.
                    var pdu = new byte[(head[4] << 8 | head[5]) - 1];
                    s.ReadExactly(pdu);
                    // Bytes 1 and 2 give the start address. Bytes 3 and 4 give the count for reads
                    // and multiple writes, or the value for functions 5 and 6.
                    int fc = pdu[0], addr = pdu[1] << 8 | pdu[2], n = pdu[3] << 8 | pdu[4];
                    var reply = new List<byte> { (byte)fc };
                    // Any function other than 3 at address 0xFE00 or above gets an exception
                    // reply: the function code with its high bit set, then code 2.
                    if (addr >= 0xFE00 && fc != 3)
                        reply = new List<byte> { (byte)(fc | 0x80), 2 };
                    else if (fc == 1 || fc == 2)
                    {
                        // Bits are packed eight to a byte, lowest address in bit 0. Reading 3 bits
                        // from 0x4002 with only 0x4003 set gives the single byte 0x02.
                        var bits = new byte[(n + 7) / 8];
                        for (int i = 0; i < n; i++) bits[i / 8] |= (byte)(Regs.GetValueOrDefault(addr + i) << (i % 8));
                        reply.Add((byte)bits.Length);
                        reply.AddRange(bits);
                    }
                    else if (fc == 3)
                    {
                        reply.Add((byte)(2 * n));
                        // Each register goes out high byte first. A stored -321 is sent as FE BF.
                        for (int i = 0; i < n; i++) reply.AddRange(new[] { (byte)(Regs.GetValueOrDefault(addr + i) >> 8), (byte)Regs.GetValueOrDefault(addr + i) });
                    }
                    else
                    {
                        // Function 5 sets the coil only for FF in the value's high byte. Functions
                        // 15 and 16 take their data after the byte count at PDU index 5.
                        if (fc == 5) Regs[addr] = pdu[3] == 0xFF ? 1 : 0;
                        if (fc == 6) Regs[addr] = (short)(pdu[3] << 8 | pdu[4]);
                        for (int i = 0; fc == 15 && i < n; i++) Regs[addr + i] = (pdu[6 + i / 8] >> (i % 8)) & 1;
                        for (int i = 0; fc == 16 && i < n; i++) Regs[addr + i] = (short)(pdu[6 + 2 * i] << 8 | pdu[7 + 2 * i]);
                        // Write replies echo the start address and the count or value, as Modbus
                        // expects.
                        reply.AddRange(pdu.Skip(1).Take(4));
                    }
                    // Functions 5 and 6 carry a value where the others carry a count, so they are
                    // logged with a count of 1.
                    Log.Enqueue((fc, addr, fc == 5 || fc == 6 ? 1 : n));
                    // The reply keeps the transaction and protocol ids and the unit id. The
                    // length's high byte is written as zero, so this framing holds for replies of
                    // up to 254 bytes.
                    s.Write(head.Take(4).Concat(new[] { (byte)0, (byte)(reply.Count + 1), head[6] }).Concat(reply).ToArray());
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            // Stopping the listener ends the accept loop. Closing the clients ends their Serve
            // tasks, which swallow the resulting exceptions.
            listener.Stop();
            lock (clients) clients.ForEach(c => c.Close());
        }
    }

    public class ScadaTests
    {
        /// <summary>
        /// SpinUntil returns false once the timeout, six seconds by default, passes without the
        /// condition holding, and the callers assert on that result.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int ms = 6000) => SpinWait.SpinUntil(condition, ms);

        private static TcpListener Listen(out int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            return listener;
        }

        /// <summary>
        /// ReadExactly blocks until count bytes arrive. The callers' ReadTimeout of 5000 ms bounds
        /// the wait.
        /// </summary>
        private static byte[] Read(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            stream.ReadExactly(buffer);
            return buffer;
        }

        /// <summary>A DL/T 645 reply to a read request: wake-up bytes, the request's address and identifier, 0x91, data + 0x33.</summary>
        private static byte[] Dlt645Reply(byte[] request, byte[] data, int checksumError = 0)
        {
            // The reply reuses the request's start byte, six address bytes and second start byte
            // (request bytes 0 to 7). It also reuses the four identifier bytes at 10 to 13, which
            // are already offset, followed by the data with 0x33 added to each byte.
            var frame = request.Take(8).Concat(new byte[] { 0x91, (byte)(4 + data.Length) })
                .Concat(request.Skip(10).Take(4)).Concat(data.Select(t => (byte)(t + 0x33))).ToList();
            // A non-zero checksumError shifts the checksum byte so the driver must reject the
            // frame.
            frame.Add((byte)(frame.CheckSum() + checksumError));
            frame.Add(0x16);
            return new byte[] { 0xFE, 0xFE, 0xFE, 0xFE }.Concat(frame).ToArray();
        }

        [Fact]
        public void Dlt645ReadsAMeterRegisterOverTcpAndRejectsABadChecksum()
        {
            // The test plays the meter. The driver connects to this listener and sends its read
            // request unprompted once BeginListen starts polling every 100 ms.
            var listener = Listen(out int port);
            using var meter = new DLT645(new TcpComm("127.0.0.1", port), "1234");
            var changes = new ConcurrentQueue<int?>();
            meter.RegValueChanged += (s, e) => changes.Enqueue(e.NewValue);
            meter.BeginListen("A相电压", 100);
            using var client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            stream.ReadTimeout = 5000;

            var request = Read(stream, 16);
            // The request carries the address "1234" as BCD, low byte first and zero-padded to six
            // bytes, then control 0x11 and data length 4, then the offset identifier.
            Assert.Equal(new byte[] { 0x68, 0x34, 0x12, 0, 0, 0, 0, 0x68, 0x11, 0x04, 0x33, 0x34, 0x34, 0x35 }, request.Take(14));
            Assert.Equal(request.Take(14).CheckSum(), request[14]);
            Assert.Equal(0x16, request[15]);
            // The reply data 05 22 is BCD with the low byte first, giving 2205. The driver reports
            // it as 220.5, while the int? NewValue of the change event holds 220.
            stream.Write(Dlt645Reply(request, new byte[] { 0x05, 0x22 }));
            Assert.True(WaitFor(() => meter["A相电压"].Double == 220.5));
            Assert.True(WaitFor(() => meter.ConnectState == ConnectStates.Connected));
            Assert.Contains(220, changes);

            // The next poll is answered with a checksum one too high. The link drops to UnConnect,
            // and the last good value 220.5 stays in place.
            stream.Write(Dlt645Reply(Read(stream, 16), new byte[] { 0x06, 0x22 }, checksumError: 1));
            Assert.True(WaitFor(() => meter.ConnectState == ConnectStates.UnConnect));
            Assert.Equal(220.5, meter["A相电压"].Double);
            listener.Stop();
        }

        [Fact]
        public void Syteria104StartsItsLinkAndStoresPushedValues()
        {
            var listener = Listen(out int port);
            using var device = new SYTERIA_104(new TcpComm("127.0.0.1", port));
            // All three register names end in an information object address (16385, 24577, 24578),
            // so the one config string covers three objects.
            device.BeginListen("遥测16385,遥脉24577,遥脉24578", 100);
            using var client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            stream.ReadTimeout = 5000;

            // The driver opens the IEC 60870-5-104 link with STARTDT act (control byte 0x07). The
            // test confirms it with STARTDT con (0x0B).
            Assert.Equal(new byte[] { 0x68, 0x04, 0x07, 0, 0, 0 }, Read(stream, 6));
            stream.Write(new byte[] { 0x68, 0x04, 0x0B, 0, 0, 0 });
            // Next comes a general interrogation: type 100, cause 6 (activation), common address
            // 1, object address 0 and qualifier 20 for a station interrogation.
            Assert.Equal(new byte[] { 0x68, 0x0E, 0, 0, 0, 0, 0x64, 0x01, 0x06, 0, 0x01, 0, 0, 0, 0, 0x14 }, Read(stream, 16));
            // A float (type 13) at 16385 and an integrated total (type 15, more than a float holds exactly) at 24577, both answers to the interrogation, in one write.
            var frames = new List<byte>();
            foreach (var (type, ioa, value) in new[] { (13, 16385, BitConverter.GetBytes(12.5f)), (15, 24577, BitConverter.GetBytes(16777217)) })
            {
                // Length 0x12 is 18 bytes: four control bytes, a six-byte ASDU header, a
                // three-byte object address, four value bytes and one trailing byte added after
                // the loop. Cause 20 marks the reply to the station interrogation.
                frames.AddRange(new byte[] { 0x68, 0x12, 0, 0, 0, 0, (byte)type, 0x01, 20, 0, 0x01, 0, (byte)ioa, (byte)(ioa >> 8), 0 });
                frames.AddRange(value);
                frames.Add(0);
            }
            // Normalised values (type 21) in sequence (SQ = 1) from 24578: two bytes each, low byte first.
            frames.AddRange(new byte[] { 0x68, 0x11, 0, 0, 0, 0, 21, 0x82, 20, 0, 0x01, 0, 0x02, 0x60, 0, 0x2C, 0x01, 0xFE, 0xFF });
            stream.Write(frames.ToArray());
            Assert.True(WaitFor(() => device["遥测16385"].Float == 12.5f && device["遥脉24577"].Double == 16777217 && device["遥脉24578"].Double == 300));
            Assert.True(WaitFor(() => device.ConnectState == ConnectStates.Connected));
            // The device must accept a write to the float object.
            Assert.True(device.WriteReg("遥测16385", 1).IsSucceed);
            listener.Stop();
        }

        [Fact]
        public void Syteria104AcknowledgesEveryEighthIFrameAndAnswersTestFrames()
        {
            var listener = Listen(out int port);
            using var device = new SYTERIA_104(new TcpComm("127.0.0.1", port));
            device.BeginListen("遥测16385", 100);
            using var client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            stream.ReadTimeout = 5000;
            Read(stream, 6);
            stream.Write(new byte[] { 0x68, 0x04, 0x0B, 0, 0, 0 });
            Read(stream, 16);
            // Eight I-frames (N(S) 0..7), each a float at 16385: after the eighth the S-frame carries N(R) = 8.
            for (int ns = 0; ns < 8; ns++)
                stream.Write(new byte[] { 0x68, 0x12, (byte)(ns << 1), 0, 0, 0, 13, 0x01, 3, 0, 0x01, 0, 0x01, 0x40, 0, 0, 0, 0x48, 0x41, 0 });
            // The S-frame is control byte 0x01, with N(R) = 8 shifted left by one in the third and
            // fourth bytes. It appears only after the eighth I-frame.
            Assert.Equal(new byte[] { 0x68, 0x04, 0x01, 0, 8 << 1, 0 }, Read(stream, 6));
            // TESTFR act (0x43) must be answered with TESTFR con (0x83).
            stream.Write(new byte[] { 0x68, 0x04, 0x43, 0, 0, 0 });
            Assert.Equal(new byte[] { 0x68, 0x04, 0x83, 0, 0, 0 }, Read(stream, 6));
            listener.Stop();
        }

        [Fact]
        public void Ah500ReadsAndWritesRegistersOverModbusTcp()
        {
            using var peer = new ModbusPeer();
            // SR5 maps to holding register 0xC005. The -321 placed there must read back as a
            // signed value.
            peer.Regs[0xC005] = -321;
            using var plc = new AH500(new TcpComm("127.0.0.1", peer.Port), 1);

            Assert.Equal(-321, (int?)plc.ReadReg("SR5"));
            // SR6 with two values writes 0xC006 and 0xC007, and the peer's dictionary shows both.
            Assert.True(plc.WriteReg("SR6", 7, 8));
            Assert.Equal(new[] { 7, 8 }, new[] { peer.Regs[0xC006], peer.Regs[0xC007] });
            Assert.True(plc.SetBit("SM3"));
            // SM3 is the coil at 0x4003. Reading three bits from SM2 covers 0x4002 to 0x4004 in
            // one function 1 request and gives 0, 1, 0.
            Assert.Equal(new int?[] { 0, 1, 0 }, plc.ReadNReg("SM2", 3).Values.Select(t => t.Value));
            Assert.Contains((3, 0xC005, 1), peer.Log);
            Assert.Contains((5, 0x4003, 1), peer.Log);
            Assert.Contains((1, 0x4002, 3), peer.Log);

            // An exception reply and an unknown area both fail the write.
            Assert.False(plc.WriteReg("E0", 1));
            // The peer answers E0 with an exception, and X0 names an area the driver refuses. Both
            // writes must report failure.
            Assert.False(plc.WriteReg("X0", 1));
        }

        [Fact]
        public void BaseDevicePollsOnItsCycleRaisesEventsAndKeepsAlarms()
        {
            // The peer is not in a using block because it is disposed halfway through, to cut the
            // connection.
            var peer = new ModbusPeer();
            peer.Regs[0xC000] = 1;
            using var plc = new AH500(new TcpComm("127.0.0.1", peer.Port), 1);
            var states = new ConcurrentQueue<ConnectStates>();
            var values = new ConcurrentQueue<int?>();
            int reads = 0;
            plc.ConnectStateChanged += (s, e) => states.Enqueue(e.ConnectState);
            // RegValueChanged is raised only when a value changes, while RegReadValueChanged
            // counts every read of SR0. Requiring at least four reads proves polling continues
            // between changes.
            plc.RegValueChanged += (s, e) => { if (((RegInfo)s).RegName == "SR0") values.Enqueue(e.NewValue); };
            plc.RegReadValueChanged += (s, e) => { if (((RegInfo)s).RegName == "SR0") Interlocked.Increment(ref reads); };
            plc.BeginListen("SR0~1", 50);

            Assert.True(WaitFor(() => values.Contains(1)));
            peer.Regs[0xC000] = 2;
            Assert.True(WaitFor(() => values.Contains(2) && reads >= 4));
            // Only the changes 1 and 2 are queued, however many polls saw each value.
            Assert.Equal(new int?[] { 1, 2 }, values);
            Assert.Equal(ConnectStates.Connected, states.First());
            // Both registers are one package: every scan is a single read of two words.
            Assert.All(peer.Log, t => Assert.Equal((3, 0xC000, 2), t));

            peer.Dispose();
            // Losing the peer sets ConnectState to UnConnect, and the connect-state system
            // register drops to 0.
            Assert.True(WaitFor(() => plc.ConnectState == ConnectStates.UnConnect && plc.SystemReg[BaseDevice.SystemTag_ConnectState].Value == 0));

            var raised = new List<Alarm>();
            var reset = new List<Alarm>();
            plc.AlarmTriggered += (s, e) => raised.Add(e.Alarm);
            plc.AlarmReset += (s, e) => reset.Add(e.Alarm);
            var alarm = new Alarm { AlarmCode = "E1" };
            plc.OnAlarmTrigger(alarm);
            // A second alarm with the same code while the first is active raises no event, so only
            // the first instance is recorded.
            plc.OnAlarmTrigger(new Alarm { AlarmCode = "E1" });
            Assert.Equal(new[] { alarm }, raised);
            Assert.True(plc.IsAlarmed);
            plc.OnAlarmReset(alarm);
            Assert.Equal(new[] { alarm }, reset);
            // Resetting the alarm raises AlarmReset, stamps CloseTime and clears IsAlarmed.
            Assert.NotNull(alarm.CloseTime);
            Assert.False(plc.IsAlarmed);
        }

        [Fact]
        public void RegisterRangesResolveAndConsecutiveWritesMerge()
        {
            using var peer = new ModbusPeer();
            using var plc = new AH500(new TcpComm("127.0.0.1", peer.Port), 1);
            // Names are matched case-insensitively, "~" expands a range, and the full-width
            // semicolon separates entries: "sr0~2；SR5" gives SR0, SR1, SR2, SR5.
            Assert.Equal(new[] { "SR0", "SR1", "SR2", "SR5" }, plc.GetRegisters("sr0~2；SR5").Keys);

            // The dictionary is not in address order. The driver still merges SR10 and SR11 into
            // one function 16 write of two words, and sends SR13 alone as function 6.
            Assert.True(plc.WriteMulReg(new Dictionary<string, object[]> { { "SR11", new object[] { 2 } }, { "SR10", new object[] { 1 } }, { "SR13", new object[] { 4 } } }));
            Assert.Equal(new[] { (16, 0xC00A, 2), (6, 0xC00D, 1) }, peer.Log.OrderBy(t => t.Address));
            Assert.Equal(new[] { 1, 2, 4 }, new[] { peer.Regs[0xC00A], peer.Regs[0xC00B], peer.Regs[0xC00D] });
            // Text written by name is encoded in the encoding given.
            Assert.True(plc.WriteMulReg(new Dictionary<string, string> { { "SR0", "AB" } }, System.Text.Encoding.Unicode));
            Assert.Equal(new[] { 0x41, 0x42 }, new[] { peer.Regs[0xC000], peer.Regs[0xC001] });
        }

        [Fact]
        public void TcpServerHandsAConnectingDeviceToItsLinkAndFramesTheRest()
        {
            // A frame is a two-byte header whose second byte gives the payload length. 68 02 AA BB
            // is one frame, and 68 00 is a frame with no payload.
            ResponseInfo Apdu() => new ResponseInfo(ResponseType.LengthAndUnknownLength) { Length = 2, ComputeLengthFromData = d => d[1] };
            using var server = new TcpServer(0, Apdu());
            int port = int.Parse(server.ToString().Split(':').Last());
            // The device client binds its local port before connecting. The comm is built for that
            // port, so the server can pass this connection to it.
            using var device = new TcpClient(new IPEndPoint(IPAddress.Loopback, 0));
            using var comm = new TcpServerComm("127.0.0.1", ((IPEndPoint)device.Client.LocalEndPoint).Port, Apdu()) { TcpServer = server };
            var commFrames = new ConcurrentQueue<string>();
            var serverFrames = new ConcurrentQueue<string>();
            comm.DataReceived += (s, e) => commFrames.Enqueue(Convert.ToHexString(e.ReceivedData.ToArray()));
            server.DataReceived += (s, e) => serverFrames.Enqueue(Convert.ToHexString(e.ReceivedData.ToArray()));

            device.Connect(IPAddress.Loopback, port);
            Assert.True(WaitFor(() => comm.ConnectState == ConnectStates.Connected));
            device.GetStream().Write(new byte[] { 0x68, 0x02, 0xAA, 0xBB, 0x68, 0x01 });
            // The second frame's last byte comes in a separate write, yet the comm delivers whole
            // frames only.
            device.GetStream().Write(new byte[] { 0xCC });
            Assert.True(WaitFor(() => commFrames.Count == 2));
            Assert.Equal(new[] { "6802AABB", "6801CC" }, commFrames);
            Assert.True(comm.SendBytes(new byte[] { 1, 2 }));
            device.GetStream().ReadTimeout = 5000;
            Assert.Equal(new byte[] { 1, 2 }, Read(device.GetStream(), 2));

            // A client from any other port is not claimed by the comm. Its frames go to the
            // server's own DataReceived, and the comm gets nothing further.
            using var other = new TcpClient("127.0.0.1", port);
            other.GetStream().Write(new byte[] { 0x68, 0x01, 0xDD, 0x68, 0x00 });
            Assert.True(WaitFor(() => serverFrames.Count == 2));
            Assert.Equal(new[] { "6801DD", "6800" }, serverFrames);
            Assert.Empty(commFrames.Skip(2));

            device.Close();
            // Closing the device's socket must drop the comm to UnConnect.
            Assert.True(WaitFor(() => comm.ConnectState == ConnectStates.UnConnect));
        }

        [Fact]
        public void TcpServerKeepsAFrameThatArrivesInTwoParts()
        {
            using var server = new TcpServer(0, new ResponseInfo(ResponseType.LengthAndUnknownLength) { Length = 2, ComputeLengthFromData = d => d[1] });
            int port = int.Parse(server.ToString().Split(':').Last());
            var frames = new ConcurrentQueue<string>();
            server.DataReceived += (s, e) => frames.Enqueue(Convert.ToHexString(e.ReceivedData.ToArray()));
            using var device = new TcpClient("127.0.0.1", port);
            device.GetStream().Write(new byte[] { 0x68, 0x02, 0xAA });
            // The pause lets the first part arrive alone. The server must keep the partial frame
            // until the remaining byte completes it, then split off the next frame.
            Thread.Sleep(300);
            device.GetStream().Write(new byte[] { 0xBB, 0x68, 0x00 });
            Assert.True(WaitFor(() => frames.Count == 2));
            Assert.Equal(new[] { "6802AABB", "6800" }, frames);
        }

        [Fact]
        public void RegistersAddedByHotLoadConfigRaiseValueChanges()
        {
            using var peer = new ModbusPeer();
            using var plc = new AH500(new TcpComm("127.0.0.1", peer.Port), 1);
            var values = new ConcurrentQueue<int?>();
            plc.RegValueChanged += (s, e) => { if (((RegInfo)s).RegName == "SR1") values.Enqueue(e.NewValue); };
            plc.BeginListen("SR0", 50);
            // HotLoadConfig adds SR1 while polling runs. The new register must be polled and raise
            // changes without restarting BeginListen.
            plc.HotLoadConfig("SR0,SR1");
            peer.Regs[0xC001] = 5;
            Assert.True(WaitFor(() => values.Contains(5)));
        }

        [Fact]
        public void UdpCommExchangesDatagramsAndVirtualCommStaysLocal()
        {
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int port = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
            // The echo peer answers exactly two datagrams, each reversed, then its task ends.
            var echo = Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var data = peer.Receive(ref from);
                    peer.Send(data.Reverse().ToArray(), data.Length, from);
                }
            });
            using var connected = new UdpComm("127.0.0.1", port) { RespondTimeOut = 500 };
            Assert.Equal(new byte[] { 3, 2, 1 }, connected.ReadBytes(new byte[] { 1, 2, 3 }, null));

            int localPort;
            // The probe only borrows a free local port and releases it. The bound UdpComm then
            // sends from that port.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) localPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            using var bound = new UdpComm("127.0.0.1", port, localPort, new ResponseInfo(ResponseType.UnKnown)) { RespondTimeOut = 500 };
            Assert.Equal(new byte[] { 5, 4 }, bound.ReadBytes(new byte[] { 4, 5 }, null));
            Assert.True(WaitFor(() => echo.IsCompleted));
            // The echo task has ended, so nothing answers. ReadBytes gives null after
            // RespondTimeOut of 500 ms.
            Assert.Null(bound.ReadBytes(new byte[] { 6 }, null));

            using var virtualComm = new VirtualComm("127.0.0.1", 0);
            Assert.Equal(ConnectStates.Connected, virtualComm.ConnectState);
            Assert.True(virtualComm.SendBytes(new byte[] { 1, 2, 3 }));
            // VirtualComm counts the bytes sent, three here, and never returns data.
            Assert.Equal(3, virtualComm.SendCount);
            Assert.Null(virtualComm.ReadBytes(new byte[] { 1 }, null));
        }

        [Fact]
        public void ResponseInfoFramesOnlyWholeReplies()
        {
            // Here the header is six bytes with the payload length in bytes 4 and 5, so the header
            // 0 1 0 0 0 3 announces a 9-byte frame.
            var info = new ResponseInfo(ResponseType.LengthAndUnknownLength) { Length = 6, ComputeLengthFromData = d => d[4] << 8 | d[5] };
            info.ReceiveBuffer = new List<byte>();
            Assert.False(info.CheckResponseInfo(1, out _));
            info.ReceiveBuffer.AddRange(new byte[] { 0, 1, 0, 0, 0, 3, 1 });
            // Seven of the nine bytes are not enough, so no frame is reported yet.
            Assert.False(info.CheckResponseInfo(1, out _));
            info.ReceiveBuffer.AddRange(new byte[] { 3, 0, 9 });
            // With ten bytes buffered, a 9-byte frame is complete and its length is returned. The
            // extra byte is not counted.
            Assert.True(info.CheckResponseInfo(1, out int length));
            Assert.Equal(9, length);
            // Clone does not carry the receive buffer.
            Assert.Null(info.Clone().ReceiveBuffer);
        }
    }
}
