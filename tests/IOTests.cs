using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using CheckSumExtension = SCADA.ListExtersion;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.IO.DLT645;
using ZALVIRIO.SCADA.IO.Modbus;
using ZALVIRIO.SCADA.IO.MQTT;
using ZALVIRIO.SCADA.IO.Mqtt;
using ZALVIRIO.SCADA.IO.Simulator;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using Xunit;

namespace Tests
{
    public class IOTests
    {
        /// <summary>
        /// Spins until the condition holds or the timeout passes, and returns false on timeout.
        /// Wrapping it in Assert.True turns a device that never reaches the expected state into a
        /// failure after 8 s rather than a hang.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int ms = 8000) => SpinWait.SpinUntil(condition, ms);

        /// <summary>
        /// Builds a TCP channel aimed at a local port. If nothing listens on that port, the device
        /// owning the channel can never connect.
        /// </summary>
        private static NetChannel Loopback(int port) => new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = port } };

        /// <summary>
        /// Builds a tag of any IIOTag type with only its name, register and data type set. Scaling,
        /// converter mode and read/write mode keep the tag's defaults unless a test sets them
        /// afterwards.
        /// </summary>
        internal static T Tag<T>(string name, string register, DataType type = DataType.Int16) where T : IIOTag, new()
            => new T { Name = name, Address = new IOAddress { Register = register, DataType = type } };

        /// <summary>
        /// Tests in one xUnit collection never run in parallel with each other. This test loads a
        /// project into the host returned by ServerHostManager.GetServerHost and closes it again,
        /// so other tests using that host must not overlap.
        /// </summary>
        [Collection("ServerHost")]
        public class Runtime
        {
            [Fact]
            public void AProjectsIOLinkPollsASimulatorWritesBackAndKeepsRunningBesideADeadDevice()
            {
                // A fresh temporary directory holds both the project file and its Modules folder,
                // so runs never share files.
                var dir = Directory.CreateTempSubdirectory("iolink").FullName;
                // The module file is written as the configuration does: IOLinkServer saving its DAQManager.
                var link = new IOLinkServer();
                // Cycle 50 makes the simulator refresh every 50 ms, which lets the ramp change
                // many times within WaitFor's 8 s limit.
                var sim = new SimulatorDevice { Name = "Sim1", DeviceGroupName = "IO.Line1", ProtocolConfig = new SimulatorConfig { Cycle = 50, MinValue = 0, MaxValue = 1000 } };
                sim.Channels.Add(sim.CreateDefalutChannel());
                sim.IoTags.Add(Tag<Int32IOTag>("Ramp1", "Ramp", DataType.Int32));
                sim.IoTags.Add(Tag<Int32IOTag>("Mem", "M1", DataType.Int32));
                var fixedTag = Tag<Int32IOTag>("Fixed", "M2", DataType.Int32);
                fixedTag.ReadWriteMode = ReadWriteMode.ReadOnly;
                sim.IoTags.Add(fixedTag);
                // Plc1 gets a free port that nobody listens on, so it is the dead device.
                // RetryInterval 1 makes it retry often while the test checks that the simulator is
                // unaffected.
                var plc = new ModbusDevice { Name = "Plc1", DeviceGroupName = "IO", FaultConfig = new FaultConfig { RetryInterval = 1 } };
                plc.Channels.Add(Loopback(DataServiceTests.FreePort()));
                plc.IoTags.Add(Tag<Int16IOTag>("R1", "40001"));
                link.DAQManager.Devices.Add(sim);
                link.DAQManager.Devices.Add(plc);
                link.DAQManager.DeviceGroupNames.Add(new DeviceGroupName { Name = "IO.Line1" });
                Assert.True(link.SaveAs(Path.Combine(dir, "Modules", "IOLink.scfg")));
                // The project names a single module. RunType gives the server type and assembly to
                // create, and FileName is relative to the project file, which is why it matches
                // the path saved above.
                File.WriteAllText(Path.Combine(dir, "P.sproj"), "{\"Name\":\"P\",\"Modules\":[{\"Name\":\"IOLink\",\"RunType\":\"ZALVIRIO.SCADA.IOCore.IOLinkServer,ZALVIRIO.SCADA.IOCore.dll\",\"FileName\":\"Modules/IOLink.scfg\"}]}");

                var host = ServerHostManager.GetServerHost();
                Assert.True(host.LoadProject(Path.Combine(dir, "P.sproj")));
                var project = host.Project;
                try
                {
                    // Init must come before Start. Lookups in project.Objects are made after both
                    // calls.
                    project.Init();
                    project.Start();
                    // Object paths are group, device and tag joined by dots. Sim1 in group
                    // IO.Line1 exposes IO.Line1.Sim1.Ramp1, while Plc1 in group IO is reached as
                    // IO.Plc1.
                    var ramp = (IIOTag)project.Objects["IO.Line1.Sim1.Ramp1"];
                    var mem = (IIOTag)project.Objects["IO.Line1.Sim1.Mem"];
                    var dead = (BaseDevice)project.Objects["IO.Plc1"];
                    Assert.IsType<SimulatorDevice>(project.Objects["IO.Line1.Sim1"]);
                    Assert.Equal("IO.Line1", ((DAQManager)project.Objects["IO"]).DeviceGroupNames.Single().Name);

                    // The check waits for good quality and a value above 2. This proves the ramp
                    // is really running, not just initialised.
                    Assert.True(WaitFor(() => ramp.QualityStamp == (ushort)DataQuality.Good && ramp.Value is int v && v > 2));
                    var seen = (int)ramp.Value;
                    Assert.True(WaitFor(() => (int)ramp.Value != seen));

                    // The value is written as the string "42". The check then expects the integer
                    // 42 and a Success write status, so the tag converts the string to its Int32
                    // type.
                    mem.Value = "42";
                    Assert.True(WaitFor(() => Equals(mem.Value, 42) && mem.WriteValueStatus == WriteValueStatus.Success));
                    var fixedRuntime = (IIOTag)project.Objects["IO.Line1.Sim1.Fixed"];
                    // Fixed is ReadOnly. After the 200 ms pause its Value must still be null,
                    // meaning the write was refused instead of being stored.
                    fixedRuntime.Value = 5;
                    Thread.Sleep(200);
                    Assert.Null(fixedRuntime.Value);

                    // The dead device must show Disconnect, and its tag must carry NotConnected
                    // quality. Only after that is the ramp checked for a new change, proving the
                    // simulator keeps updating beside the failed device.
                    Assert.True(WaitFor(() => dead.ChannelStatus == ChannelStatus.Disconnect && dead.IoTags[0].QualityStamp == (ushort)DataQuality.NotConnected));
                    seen = (int)ramp.Value;
                    Assert.True(WaitFor(() => (int)ramp.Value != seen));
                    // The status list reports ChannelStatus as a byte, hence the cast of Normal in
                    // the comparison.
                    var status = ((IOCommand)project.Commands["IOCommand"]).GetAllDevicesStatuInfo();
                    Assert.Equal((byte)ChannelStatus.Normal, status.Single(s => s.DevicePath == "IO.Line1.Sim1").ChannelStatus);

                    // Stopping a device through the command must succeed and must leave the
                    // runtime object in the Stop state.
                    Assert.True(((IOCommand)project.Commands["IOCommand"]).StopDevice("IO.Line1.Sim1").IsSuccess);
                    Assert.Equal(DeviceStatus.Stop, ((BaseDevice)project.Objects["IO.Line1.Sim1"]).DeviceStatus);
                }
                finally
                {
                    // Closing the project in finally stops its devices even when an assertion
                    // above has thrown.
                    host.CloseProject();
                }
            }
        }

        /// <summary>
        /// A module is saved to disk, reloaded into a new IOLinkServer, and each tag's engineering
        /// value is checked after conversion. The value is read back from the tag and also taken
        /// from its EngineerValueChanged event.
        /// </summary>
        [Fact]
        public void AnIOModuleLoadedFromItsFileGivesTheConvertedEngineeringValuesOfItsTags()
        {
            var link = new IOLinkServer();
            var sim = new SimulatorDevice { Name = "Sim1", DeviceGroupName = "IO", ProtocolConfig = new SimulatorConfig { Cycle = 50 } };
            sim.Channels.Add(sim.CreateDefalutChannel());
            var linear = Tag<Int16IOTag>("Linear", "M1");
            linear.Address.ConverterMode = IoDataConverterMode.Linear;
            (linear.MinValue, linear.MaxValue, linear.MinEngineerValue, linear.MaxEngineerValue) = (0, 27648, 0, 100);
            var table = Tag<Int16IOTag>("Table", "M2");
            table.Address.ConverterMode = IoDataConverterMode.DatatablePass;
            // The table maps raw 1 to 10 and raw 2 to 20, so writing 2 below yields 20.
            table.Address.ValueTable.Add((short)1, (short)10);
            table.Address.ValueTable.Add((short)2, (short)20);
            var bcd = Tag<Int16IOTag>("Bcd", "M3");
            // BCD8421 reads each hex digit as a decimal digit, so raw 0x1234 yields 1234.
            bcd.Address.ConverterMode = IoDataConverterMode.BCD8421;
            foreach (var tag in new IIOTag[] { linear, table, bcd })
                sim.IoTags.Add(tag);
            link.DAQManager.Devices.Add(sim);
            var file = Path.Combine(Directory.CreateTempSubdirectory("iolink").FullName, "Modules", "IOLink.scfg");
            Assert.True(link.SaveAs(file));

            var loaded = new IOLinkServer();
            Assert.True(loaded.Load(file) && loaded.Init() && loaded.Start());
            try
            {
                var tags = loaded.IOTagManager.TagFullNameMap;
                // Seeds one null entry per tag name before the handlers are attached. The handlers
                // then only overwrite existing keys.
                var engineer = tags.Values.ToDictionary(t => t.Name, t => (object)null);
                foreach (var tag in tags.Values)
                    tag.EngineerValueChanged += (s, e) => engineer[((IIOTag)s).Name] = e.Value;
                tags["IO.Sim1.Linear"].Value = 13824;
                tags["IO.Sim1.Table"].Value = 2;
                tags["IO.Sim1.Bcd"].Value = 0x1234;
                // Bcd is written last, so the test waits on it before comparing all three values.
                Assert.True(WaitFor(() => Equals(tags["IO.Sim1.Bcd"].EngineerValue, (short)1234)));
                // Raw values keep the Int16 type of the tags, (short)13824 and so on, even though
                // ints were assigned.
                Assert.Equal(new object[] { (short)13824, (short)2, (short)0x1234 }, new[] { "Linear", "Table", "Bcd" }.Select(n => tags["IO.Sim1." + n].Value));
                Assert.Equal(new object[] { (short)50, (short)20, (short)1234 }, new[] { "Linear", "Table", "Bcd" }.Select(n => tags["IO.Sim1." + n].EngineerValue));
                Assert.Equal(new object[] { (short)50, (short)20, (short)1234 }, new[] { "Linear", "Table", "Bcd" }.Select(n => engineer[n]));

                // A value the table doesn't hold is its own engineering value.
                tags["IO.Sim1.Table"].Value = 3;
                // Raw 3 has no table entry, so it passes through unchanged.
                Assert.True(WaitFor(() => Equals(tags["IO.Sim1.Table"].EngineerValue, (short)3)));
            }
            finally
            {
                loaded.Stop();
            }
        }

        /// <summary>
        /// SearchEntities lists device paths. SearchProperties(path, a, b) lists the tag paths
        /// beneath a path. The expected results show the second argument skips tags and the third
        /// caps how many are returned: skipping 1 of T1 and T2 leaves T2.
        /// </summary>
        [Fact]
        public void TopicSearchesListTheDevicesAndPageTheTagsBeneathAnEntityOrGroup()
        {
            var link = new IOLinkServer();
            var a = new SimulatorDevice { Name = "A", DeviceGroupName = "IO.L1" };
            a.IoTags.Add(Tag<Int32IOTag>("T1", "M1"));
            a.IoTags.Add(Tag<Int32IOTag>("T2", "M2"));
            var b = new SimulatorDevice { Name = "B", DeviceGroupName = "IO.L10" };
            b.IoTags.Add(Tag<Int32IOTag>("T3", "M3"));
            link.DAQManager.Devices.Add(a);
            link.DAQManager.Devices.Add(b);
            // The devices are never started. Searching reads only the configured devices and tags.
            var io = (IOCommand)link.Command;
            Assert.Equal(new[] { "IO.L1.A", "IO.L10.B" }, io.SearchEntities());
            // A group holds its own devices' tags, not those of a group that only shares its name's start.
            Assert.Equal(new[] { "IO.L1.A.T2" }, io.SearchProperties("IO.L1", 1, 5));
            // A full device path also works as the search root, and a cap of 1000 returns every
            // tag.
            Assert.Equal(new[] { "IO.L10.B.T3" }, io.SearchProperties("IO.L10.B", 0, 1000));

            // The tag server's command follows the same rules. Its paths start with Tag, and a
            // group includes the tags of its subgroups.
            var tags = new ZALVIRIO.SCADA.Tag.TagServer();
            var g = new ZALVIRIO.SCADA.Tag.TagGroup { Name = "G" };
            var sub = new ZALVIRIO.SCADA.Tag.TagGroup { Name = "S" };
            tags.RootTagGroup.TagGroups.Add(g);
            g.TagGroups.Add(sub);
            g.Tags.Add(new ZALVIRIO.SCADA.Tag.BoolTag { Name = "B1" });
            sub.Tags.Add(new ZALVIRIO.SCADA.Tag.BoolTag { Name = "B2" });
            var tagCommand = (ZALVIRIO.SCADA.Tag.TagCommand)tags.Command;
            Assert.Equal(new[] { "Tag.G.B1", "Tag.G.S.B2" }, tagCommand.SearchProperties("Tag.G", 0, 1000));
            // From Tag, skipping 1 of B1 and B2 with a cap of 1 leaves only B2.
            Assert.Equal(new[] { "Tag.G.S.B2" }, tagCommand.SearchProperties("Tag", 1, 1));
            // An unknown path returns an empty result rather than throwing.
            Assert.Empty(tagCommand.SearchProperties("Tag.X", 0, 1000));
        }

        [Fact]
        public void AModbusTcpDeviceReadsWordsInItsByteOrderAndWritesThemBack()
        {
            // ModbusPeer is a local Modbus TCP server whose Regs array is seeded before the device
            // starts. Its Log records each request the device makes.
            using var peer = new ModbusPeer();
            peer.Regs[0] = unchecked((short)0xFBFF); // -5 with its bytes swapped (BA)
            peer.Regs[2] = 0x4148;                 // 12.5f, high word first
            peer.Regs[4] = 0x0001;                 // 0x00020001 with the words swapped (CDAB)
            peer.Regs[5] = 0x0002;
            peer.Regs[7] = 1;
            peer.Regs[8] = 0x0002;                 // bit 9 of the word read BA
            // The device reads Int32 values with their two words swapped (CDAB) and Int16 values
            // with their two bytes swapped (BA). The seeded registers are encoded to match.
            var device = new ModbusDevice { Name = "Plc1", ProtocolConfig = new ModbusConfig { Int32Swap = DWordSwap.CDAB, Int16Swap = WordSwap.BA } };
            device.Channels.Add(Loopback(peer.Port));
            var word = Tag<Int16IOTag>("W", "40001");
            var real = Tag<FloatIOTag>("F", "40003", DataType.Float);
            var dword = Tag<Int32IOTag>("D", "40005", DataType.Int32);
            var coil = Tag<BoolIOTag>("C", "00008", DataType.Bool);
            // Register 90001 lies in no Modbus area. This tag must end with Bad quality, while the
            // channel stays Normal and the other tags keep updating.
            var bad = Tag<Int16IOTag>("X", "90001");    // no such Modbus area
            var flag = Tag<BoolIOTag>("B", "40009", DataType.Bool);
            // With BA, word 0x0002 reads as 0x0200, which has bit 9 set, so the flag reads true.
            flag.Address.BitNo = 9;
            foreach (var tag in new IIOTag[] { word, real, dword, coil, bad, flag })
                device.IoTags.Add(tag);
            device.Start();
            try
            {
                Assert.True(WaitFor(() => Equals(word.Value, (short)-5) && Equals(real.Value, 12.5f) && Equals(dword.Value, 0x20001) && Equals(coil.Value, true) && Equals(flag.Value, true)));
                Assert.Equal((ushort)DataQuality.Bad, bad.QualityStamp);
                Assert.Equal(ChannelStatus.Normal, device.ChannelStatus);

                // The writes are encoded back with the same swaps. 300 is 0x012C and is stored as
                // 0x2C01. 0x30004 is stored with its low word first, giving Regs[4] = 4 and
                // Regs[5] = 3. Clearing bit 9 leaves Regs[8] = 0.
                dword.Value = 0x30004;
                word.Value = 300;
                flag.Value = false;
                Assert.True(WaitFor(() => Equals(word.Value, (short)300) && Equals(dword.Value, 0x30004) && Equals(flag.Value, false)));
                Assert.Equal(new[] { 0x2C01, 4, 3, 0 }, new[] { peer.Regs[0], peer.Regs[4], peer.Regs[5], peer.Regs[8] });
                // The Int32 write must go out as a single function 16 request covering both
                // registers at address 4, not as two separate word writes.
                Assert.Contains(peer.Log, l => l.Fc == 16 && l.Address == 4 && l.Count == 2);
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public void ADlt645MeterIsReadThroughTheScadaDriver()
        {
            // Port 0 lets the OS pick a free port. The meter simulator below serves one client on
            // it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = Task.Run(() =>
            {
                try
                {
                    // The server answers each 16-byte request with a reply. The loop ends when the
                    // client closes and ReadExactly throws, and the catch discards that exception.
                    using var client = listener.AcceptTcpClient();
                    var stream = client.GetStream();
                    var request = new byte[16];
                    while (true)
                    {
                        stream.ReadExactly(request);
                        // Reply: the request's address and identifier, 0x91, data 0x05 0x22 (+0x33) = 220.5 V.
                        var frame = request.Take(8).Concat(new byte[] { 0x91, 6 }).Concat(request.Skip(10).Take(4)).Concat(new byte[] { 0x38, 0x55 }).ToList();
                        // The frame checksum is taken over the bytes built so far, before the 0x16
                        // end byte is added.
                        frame.Add(CheckSumExtension.CheckSum(frame));
                        frame.Add(0x16);
                        // The four 0xFE bytes go in front of the frame, so the driver must skip
                        // them while parsing.
                        stream.Write(new byte[] { 0xFE, 0xFE, 0xFE, 0xFE }.Concat(frame).ToArray());
                    }
                }
                catch (Exception) { }
            });
            var meter = new DLT645Device { Name = "M1", ProtocolConfig = new DLT645Config { MeterAddress = "000000001234" } };
            meter.Channels.Add(Loopback(port));
            var ua = Tag<DoubleIOTag>("Ua", "A相电压", DataType.Double);
            meter.IoTags.Add(ua);
            // The register name must appear among the meter's offered registers before it is
            // polled.
            Assert.Contains("A相电压", meter.GetRegisters());
            meter.Start();
            try
            {
                Assert.True(WaitFor(() => Equals(ua.Value, 220.5) && ua.QualityStamp == (ushort)DataQuality.Good));
            }
            finally
            {
                meter.Stop();
                listener.Stop();
            }
        }

        /// <summary>
        /// An MQTT device subscribes to one topic per tag and sets each tag from that topic's
        /// published text.
        /// </summary>
        [Fact]
        public async Task AnMqttDeviceTakesThePublishedValuesOfItsTopicsAndPublishesWrites()
        {
            var port = DataServiceTests.FreePort();
            // Starts a mosquitto broker on a free port. It is killed in finally.
            using var broker = Process.Start(new ProcessStartInfo("mosquitto", "-p " + port) { RedirectStandardError = true, RedirectStandardOutput = true });
            var device = new MqttDevice { Name = "Mq1", FaultConfig = new FaultConfig { RetryInterval = 1 } };
            ((MqttConfig)device.ProtocolConfig).Port = port;
            device.Channels.Add(device.CreateDefalutChannel());
            var temp = Tag<FloatIOTag>("Temp", "plant/temp", DataType.Float);
            var run = Tag<BoolIOTag>("Run", "plant/run", DataType.Bool);
            var count = Tag<Int32IOTag>("Count", "plant/count", DataType.Int32);
            device.IoTags.Add(temp);
            device.IoTags.Add(run);
            device.IoTags.Add(count);
            device.Start();
            using var publisher = new MqttClientFactory().CreateMqttClient();
            try
            {
                // Publishing waits until the device is connected, so the device is subscribed
                // before the messages are sent.
                Assert.True(WaitFor(() => device.ChannelStatus == ChannelStatus.Normal));
                await publisher.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).Build());
                await publisher.PublishStringAsync("plant/temp", "21.5");
                await publisher.PublishStringAsync("plant/run", "1");
                // Text that does not parse as Int32 makes only that tag Bad. The device's channel
                // must remain Normal.
                await publisher.PublishStringAsync("plant/count", "not a number");
                Assert.True(WaitFor(() => Equals(temp.Value, 21.5f) && Equals(run.Value, true)));
                Assert.True(WaitFor(() => count.QualityStamp == (ushort)DataQuality.Bad));
                Assert.Equal(ChannelStatus.Normal, device.ChannelStatus);

                // The written value must come back as 30f with a Success status, so the write is
                // published and its result reaches the tag.
                temp.Value = 30;
                Assert.True(WaitFor(() => Equals(temp.Value, 30f) && temp.WriteValueStatus == WriteValueStatus.Success));
            }
            finally
            {
                device.Stop();
                broker.Kill();
            }
        }

        [Fact]
        public void ANewDeviceWhoseDialogAsksNothingRequiredPassesItsCheckWithItsDefaults()
        {
            // As the device picker and dialog do: the driver's description makes the device, its view
            // model loads it, and the dialog saves only when the view model's Error is empty.
            ZALVIRIO.SCADA.IOConfig.IOConfigBaseViewModel Open(string driver, Func<BaseDevice, ZALVIRIO.SCADA.IOConfig.IOConfigBaseViewModel> create)
            {
                // Each driver's description file is found by driver name and loaded. Its RunType
                // names the device class to create.
                var repository = new ZALVIRIO.SCADA.Common.Repository.JsonRepository(ZALVIRIO.SCADA.IOCore.Config.IODriveInfo.GetAllDrives().First(d => d.Name == driver).FilePath);
                repository.Load(typeof(ZALVIRIO.SCADA.IOCore.Config.DriveInfo));
                var device = CreateInstanceHelper.CreateInstance<BaseDevice>(((ZALVIRIO.SCADA.IOCore.Config.DriveInfo)repository.Model).RunType);
                var viewModel = create(device);
                // The dialog saves only when Error is empty. An empty Error here means every
                // required field already has a valid default.
                Assert.True(viewModel.Error == string.Empty, driver + ": " + viewModel.Error);
                viewModel.SaveModel();
                return viewModel;
            }
            Open("PW3335", d => new ZALVIRIO.SCADA.IO.PW3335Config.PW3335ConfigViewModel(d));
            Open("JuShui", d => new ZALVIRIO.SCADA.IO.JuShuiConfig.JuShuiConfigViewModel(d));
            Open("DVP", d => new ZALVIRIO.SCADA.IO.DVPConfig.DVPViewModel(d));
            Open("Memobus", d => new ZALVIRIO.SCADA.IO.MemobusConfig.MemobusViewModel(d));
            Open("MEWTOCOL", d => new ZALVIRIO.SCADA.IO.MEWTOCOLConfig.MEWTOCOLViewModel(d));
            // The device kept in the view model carries its protocol defaults, for example a
            // ProgramPort of 8888.
            var solvaLor = Open("SolvaLor", d => new ZALVIRIO.SCADA.IO.SolvaLor.SolvaLorViewModel(d));
            Assert.Equal(8888, ((ZALVIRIO.SCADA.IO.CaldaZaDownloader.SolvaLor)solvaLor.Device.ProtocolConfig).ProgramPort);
            // This view model is resolved by its name from the assembly holding
            // EUROMAP63ConfigInfo and built with Activator, passing the device to its constructor.
            var euromap = Open("EUROMAP63", d => (ZALVIRIO.SCADA.IOConfig.IOConfigBaseViewModel)Activator.CreateInstance(
                typeof(ZALVIRIO.SCADA.IO.EUROMAP63Config.EUROMAP63ConfigInfo).Assembly.GetType("ZALVIRIO.SCADA.IO.EUROMAP63Config.EUMAP63ViewModel"), d));
            var config = (ZALVIRIO.SCADA.IO.EUROMAP63.EUROMAP63Config)euromap.Device.ProtocolConfig;
            Assert.Equal(("*.dat", 10), (config.DataFileType, config.CycleTime));
        }
    }
}
