/*
 * Tests for the IO configuration path that runs without WPF. Devices are created from each
 * installed driver's description file, grouped, saved to an IOLink.scfg file under a fresh temp
 * folder, and read back by a second IOLinkServer. Around that round trip the tests also cover the
 * group's Excel export, each driver's settings view model, tag data-type text, register browser
 * lookup, the serial channel dialog, and the reconnect delay of a running device. CreateDevice is
 * the helper every test uses. Each test that writes files uses its own GUID-named folder and
 * deletes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using Xunit;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Channel;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Channel.Serial;
using ZALVIRIO.SCADA.IOCore.Config;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using DriveInfo = ZALVIRIO.SCADA.IOCore.Config.DriveInfo;
using V = ZALVIRIO.SCADA.IO;

namespace Tests
{
    /// <summary>
    /// The IO configuration's non-WPF path: a device is created from the installed driver's
    /// description (RunType), placed in a group as the device list saves it, written to
    /// IOLink.scfg and read back.
    /// </summary>
    public class IOConfigTests
    {
        // As the device picker does: IODrives.syscfg entry by name -> description file -> RunType.
        private static (BaseDevice Device, DriveInfo Info) CreateDevice(string driverName)
        {
            // First throws InvalidOperationException when no IODrives.syscfg entry carries this
            // name, so a misspelled or uninstalled driver fails the test here.
            IODriveInfo entry = IODriveInfo.GetAllDrives().First(d => d.Name == driverName);
            var repository = new JsonRepository(entry.FilePath);
            // The description file is deserialized as DriveInfo. Its RunType names the device
            // class to build, and its DevType names the protocol config type together with its
            // assembly file.
            repository.Load(typeof(DriveInfo));
            var info = (DriveInfo)repository.Model;
            // The device class comes only from the string in the description. A wrong RunType
            // therefore shows up as a failure of CreateInstance, not as a compile error.
            var device = CreateInstanceHelper.CreateInstance<BaseDevice>(info.RunType);
            device.DeviceType = info.Name;
            device.DeviceModels = info.Models;
            // Every device leaves this helper with exactly one channel, its driver's default.
            // Later calls to Channels.Single() depend on that count.
            device.Channels.Add(device.CreateDefalutChannel());
            return (device, info);
        }

        [Fact]
        public void DeviceAddedFromItsDriverDescriptionIsSavedToIOLinkAndReadBack()
        {
            var (device, info) = CreateDevice("Simulator");
            // The part of DevType after the comma is the assembly file name that the view-model
            // test later splits off.
            Assert.StartsWith("ZALVIRIO.SCADA.IO.SimulatorConfig.SimulatorConfigInfo,", info.DevType);
            device.Name = "Sim1";
            device.IoTags.Add(new Int32IOTag { Name = "T1", Address = new IOAddress { DataType = DataType.Int32, Register = "Ramp" } });

            var server = new IOLinkServer();
            server.DAQManager.DeviceGroupNames.Add(new DeviceGroupName { Name = "IO" });
            // Two group names are registered so that IO.Line1 nests under IO. Devices refer to
            // their group only by the DeviceGroupName string.
            server.DAQManager.DeviceGroupNames.Add(new DeviceGroupName { Name = "IO.Line1", isSelected = true });
            device.Init();
            // Group name and device name together give the FullName checked after loading:
            // IO.Line1 plus Sim1 gives IO.Line1.Sim1.
            device.DeviceGroupName = "IO.Line1";
            device.Parent = null;
            server.DAQManager.Devices.Add(device);
            // The second device uses a different driver, so the export below has two rows of
            // different types. Its Description fills the fourth column.
            var (second, _) = CreateDevice("ModbusTCP");
            (second.Name, second.DeviceGroupName, second.Description) = ("Plc1", "IO.Line1", "press");
            server.DAQManager.Devices.Add(second);

            // The GUID folder keeps parallel or repeated runs apart. The Modules subfolder does
            // not exist yet, so SaveAs must create it before it can return true.
            string dir = Path.Combine(Path.GetTempPath(), "iocfg-" + Guid.NewGuid().ToString("N"));
            try
            {
                string file = Path.Combine(dir, "Modules", "IOLink.scfg");
                Assert.True(server.SaveAs(file));

                // 054 reads the file as plain JSON.
                JObject json = JObject.Parse(File.ReadAllText(file));
                // Devices are saved as a JSON array in insertion order, so index 0 is Sim1.
                Assert.Equal("IO.Line1", (string)json["Devices"][0]["DeviceGroupName"]);
                Assert.Contains("IO.Line1", json["DeviceGroupNames"].Select(g => (string)g["Name"]));

                var loaded = new IOLinkServer();
                Assert.True(loaded.Load(file));
                // The loaded device collection is indexed by device name.
                BaseDevice back = loaded.DAQManager.Devices["Sim1"];
                // The concrete device class and the protocol config class both survive the round
                // trip, not just the base types.
                Assert.Equal(device.GetType(), back.GetType());
                Assert.Equal("Simulator", back.DeviceType);
                Assert.Equal("IO.Line1.Sim1", back.FullName);
                // The Simulator driver's default channel is a VirtualChannel, and reloading keeps
                // that channel type.
                Assert.IsType<VirtualChannel>(back.Channels.Single());
                Assert.Equal(device.ProtocolConfig.GetType(), back.ProtocolConfig.GetType());
                var tag = Assert.IsType<Int32IOTag>(back.IoTags["T1"]);
                Assert.Equal("Ramp", tag.Address.Register);

                // The group's device grid exports its devices as an Excel 97-2003 workbook, its dialog's
                // default (its rows, DeviceViewModel, are WPF rows that cannot load here, so the group's
                // devices are handed on directly).
                var group = loaded.DAQManager.Devices.Values.Where(d => d.DeviceGroupName == "IO.Line1");
                string xls = Path.Combine(dir, "devices.xls");
                // The result text is passed as the assertion message, so a failed export reports
                // its reason.
                Assert.True(DeviceDataGridViewModel.ExportDevices(xls, group, out string result), result);
                // The expected text is the export's result for this two-device group.
                Assert.Equal("共导出2个设备", result);
                using (var stream = File.OpenRead(xls))
                using (var book = new HSSFWorkbook(stream))
                {
                    // Row 0 is the header and is skipped. Each data row becomes its first four
                    // cells joined by |. Sim1 has no Description, so its row ends with an empty
                    // field after the last |.
                    var rows = book.GetSheetAt(0).Cast<NPOI.SS.UserModel.IRow>().Skip(1).Select(r => string.Join("|", Enumerable.Range(0, 4).Select(c => r.GetCell(c).StringCellValue)));
                    Assert.Equal(new[] { "Sim1|Simulator|IO.Line1|", "Plc1|ModbusTCP|IO.Line1|press" }, rows);
                }
                // A folder that cannot be made (a file stands in its place) gives false and the reason.
                Assert.False(DeviceDataGridViewModel.ExportDevices(Path.Combine(xls, "devices.xls"), group, out result));
                Assert.Contains("devices.xls", result);
            }
            finally
            {
                // Cleanup runs even when an assertion fails. The recursive delete also removes the
                // workbook.
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        // Each driver's device view builds this view model over the device (the database view's
        // forms are WPF views, so it has none here).
        private static readonly Dictionary<string, Func<BaseDevice, IOConfigBaseViewModel>> ViewModels = new()
        {
            ["Simulator"] = d => new V.SimulatorConfig.SimulatorViewModel(d),
            ["ModbusTCP"] = d => new V.ModbusConfig.ViewModel.ModbusConfigViewModel(d),
            ["DLT645"] = d => new V.DLT645Config.DLT645ConfigViewModel(d),
            ["MQTT"] = d => new V.MqttConfig.MqttViewModel(d),
            ["SYTERIA104"] = d => new V.SYTERIA104Config.SYTERIA104ConfigViewModel(d),
            ["OPCUA"] = d => new V.OPCUAConfig.ViewModel.OpcUaConfigViewModel(d),
            ["PW3335"] = d => new V.PW3335Config.PW3335ConfigViewModel(d),
            ["PW3337"] = d => new V.PW3337Config.PW3337ConfigViewModel(d),
            ["NPM"] = d => new V.NPMConfig.NPMConfigViewModel(d),
            ["FINSSerial"] = d => new V.FINSSerialConfig.FINSSerialViewModel(d),
            ["OmronAOI"] = d => new V.OmronAOIConfig.OmronAOIViewModel(d),
            ["FuJiNXT"] = d => new V.FuJiNXTConfig.FuJiNXTViewModel(d),
            ["AiKe"] = d => new V.AiKeConfig.AiKeConfigConfigViewModel(d),
            ["ASMOIB"] = d => Internal(typeof(V.ASM.OIBConfig.OIBConfigInfo), "OIBViewModel", d),
            ["Focas"] = d => new V.CNCConfig.Fanuc.FanucConfigViewModel(d),
            ["Siemens840D"] = d => new V.CNCConfig.CNC840DA.Siemens840DslConfigViewModel(d),
            ["Haas"] = d => new V.CNCConfig.Haas.HaasConfigViewModel(d),
            ["Syntec"] = d => new V.CNCConfig.Syntec.SyntecConfigViewModel(d),
            ["DVP"] = d => new V.DVPConfig.DVPViewModel(d),
            ["EAPDatabase"] = null,
            ["EAPLogFile"] = d => new V.EAP.LogFileConfig.LogFileConfigViewModel(d),
            ["EAPSocket"] = d => new V.EAP.SOCKETConfig.SocketConfigViewModel(d),
            ["EAPWebApi"] = d => new V.EAP.WebapiConfig.WebapiConfigModel(d),
            ["EAPWebService"] = d => new V.EAP.WebServiceConfig.WebServiceConfigModel(d),
            ["EUROMAP63"] = d => Internal(typeof(V.EUROMAP63Config.EUROMAP63ConfigInfo), "EUMAP63ViewModel", d),
            ["HJ212_2017"] = d => new V.HJ212_2017Config.HJ212_2017ViewModel(d),
            ["SYTERIA102"] = d => new V.SYTERIA102Config.SYTERIA102ConfigViewModel(d),
            ["JuShui"] = d => new V.JuShuiConfig.JuShuiConfigViewModel(d),
            ["Memobus"] = d => new V.MemobusConfig.MemobusViewModel(d),
            ["SolvaLor"] = d => new V.SolvaLor.SolvaLorViewModel(d),
            ["MEWTOCOL"] = d => new V.MEWTOCOLConfig.MEWTOCOLViewModel(d),
            ["PF4000"] = d => new V.PF4000Config.PF4000ConfigViewModel(d),
            ["SECS"] = d => new V.SECSConfig.SECSConfigViewModel(d),
            ["VBL10"] = d => new V.VBL10Config.VBL10ConfigViewModel(d),
        };

        /// <summary>
        /// Each installed driver gets one device in a single server. Its view model edits every
        /// setting shared with the protocol config and saves. The whole server is then saved and
        /// reloaded, and the loaded config and a fresh view model must both hold the edited values.
        /// </summary>
        [Fact]
        public void EveryDeviceViewSavesItsSettingsIntoTheDeviceAndIOLinkKeepsThem()
        {
            var server = new IOLinkServer();
            server.DAQManager.DeviceGroupNames.Add(new DeviceGroupName { Name = "IO" });
            // Keyed by driver name. Each value lists (property, value after SaveModel) pairs and
            // is reused to check the reloaded devices.
            var edits = new Dictionary<string, List<(string Name, object Value)>>();
            foreach (IODriveInfo entry in IODriveInfo.GetAllDrives())
            {
                var (device, info) = CreateDevice(entry.Name);
                device.Name = entry.Name;
                device.DeviceGroupName = "IO";
                server.DAQManager.Devices.Add(device);
                // As the device dialog does: the config info names the view in its own assembly (the
                // log file's reads the name off the view's type, a WPF type that cannot load here).
                DeviceConfigInfo configInfo = DeviceInfoHelper.GetDeviceConfigInfo(entry.Name);
                // DevType is "Namespace.Type,File.dll", so index 1 is the assembly file name,
                // including .dll.
                string assembly = info.DevType.Split(',')[1];
                // When a config info exists, its ProtocolType must live in the same assembly as
                // DevType. Only EAPLogFile may have no config info at all.
                Assert.True(configInfo?.ProtocolType.EndsWith("," + assembly) ?? entry.Name == "EAPLogFile", entry.Name);
                // Every installed driver must appear in ViewModels. A null entry passes this check
                // but skips the view test below; its device is still saved and reloaded.
                Assert.True(ViewModels.TryGetValue(entry.Name, out var create), entry.Name);
                if (create == null)
                {
                    continue;
                }
                IOConfigBaseViewModel viewModel = create(device);
                // GetName().Name has no extension, so .dll is appended to compare with the DevType
                // part.
                Assert.Equal(assembly, viewModel.GetType().Assembly.GetName().Name + ".dll");
                // Every setting the view shows under its protocol config's name is edited; saving
                // writes each into the config.
                object config = device.ProtocolConfig;
                var shared = Shared(viewModel, config).ToList();
                // The before values are read from the config, not from the view, so the later
                // comparison shows that SaveModel wrote into the config.
                var before = shared.Select(p => config.GetType().GetProperty(p.Name).GetValue(config)).ToList();
                foreach (var property in shared)
                {
                    Type type = property.PropertyType;
                    property.SetValue(viewModel, type == typeof(string) ? "10.0.0.7" : type == typeof(bool) ? !(bool)property.GetValue(viewModel)
                        : type.IsEnum ? Enum.GetValues(type).Cast<object>().Last() : Convert.ChangeType(7, type));
                }
                viewModel.SaveModel();
                // The values are read back from the config right after SaveModel. Both the
                // difference check and the reload checks use these values.
                var edited = edits[entry.Name] = shared.Select(p => (p.Name, config.GetType().GetProperty(p.Name).GetValue(config))).ToList();
                for (int i = 0; i < shared.Count; i++)
                {
                    Assert.False(Equals(before[i], edited[i].Value), entry.Name + "." + shared[i].Name);
                }
            }
            // At least one driver must have had a shared setting, or the round-trip checks below
            // would pass without checking anything.
            Assert.NotEmpty(edits.Values.SelectMany(e => e));
            // The meters' views keep their data format, string coding and packet length.
            Assert.All(new[] { "PW3335", "JuShui" }, name => Assert.Equal(3, edits[name].Count));

            string dir = Path.Combine(Path.GetTempPath(), "iodevs-" + Guid.NewGuid().ToString("N"));
            try
            {
                string file = Path.Combine(dir, "Modules", "IOLink.scfg");
                Assert.True(server.SaveAs(file));
                var loaded = new IOLinkServer();
                Assert.True(loaded.Load(file));
                foreach (BaseDevice back in loaded.DAQManager.Devices.Values)
                {
                    // The type checks run for every reloaded device, including drivers with a null
                    // view entry or no shared settings.
                    Assert.IsType(server.DAQManager.Devices[back.Name].GetType(), back);
                    Assert.Equal(server.DAQManager.Devices[back.Name].ProtocolConfig?.GetType(), back.ProtocolConfig?.GetType());
                    if (!edits.TryGetValue(back.Name, out var edited))
                    {
                        continue;
                    }
                    // A new view model is built over the loaded device. Its properties must show
                    // the edited values, so constructing a view loads from the device's config.
                    IOConfigBaseViewModel viewModel = ViewModels[back.Name](back);
                    foreach (var (name, value) in edited)
                    {
                        Assert.True(Equals(value, back.ProtocolConfig.GetType().GetProperty(name).GetValue(back.ProtocolConfig)), back.Name + "." + name);
                        Assert.True(Equals(value, viewModel.GetType().GetProperty(name).GetValue(viewModel)), back.Name + " view " + name);
                    }
                }
                // The loop only visits devices that were loaded, so this count catches any device
                // the load dropped.
                Assert.Equal(server.DAQManager.Devices.Count, loaded.DAQManager.Devices.Count);
            }
            finally
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        // A view model its assembly keeps internal, built as its view builds it.
        private static IOConfigBaseViewModel Internal(Type configInfo, string name, BaseDevice device)
        {
            // The view model is looked up by its simple name in the config info's namespace and
            // assembly. If the name is missing, GetType returns null and CreateInstance throws.
            // CreateInstance(Type, object[]) needs a public constructor that takes the device,
            // even though the type itself is internal.
            return (IOConfigBaseViewModel)Activator.CreateInstance(configInfo.Assembly.GetType(configInfo.Namespace + "." + name), device);
        }

        // The view model's plain settings that its device's protocol config keeps under the same name.
        private static IEnumerable<System.Reflection.PropertyInfo> Shared(object viewModel, object config)
        {
            // Only properties declared in the view model's own assembly count, so base members
            // declared elsewhere are excluded. Each must be writable, primitive, enum or string,
            // and match a config property of the same name and exactly the same type.
            return viewModel.GetType().GetProperties().Where(p => p.DeclaringType.Assembly == viewModel.GetType().Assembly && p.CanWrite
                && (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string))
                && config.GetType().GetProperty(p.Name)?.PropertyType == p.PropertyType);
        }

        /// <summary>
        /// For five data types, the row's DataTypeText must pass the import rule, and assigning
        /// that text back must restore the DataType.
        /// </summary>
        [Fact]
        public void TagRowNamesItsDataTypeAsTheTagImportTakesItBack()
        {
            // The row's list (IOTagListViewModel) is a WPF type that cannot load here, so the row is
            // loaded from its tag without it; export writes DataTypeText, import checks it by the
            // rule and sets it back.
            var rule = new IOTagDataTypeRule();
            foreach (DataType type in new[] { DataType.Bool, DataType.Int64, DataType.UInt16, DataType.Int32, DataType.DateTime })
            {
                // No constructor runs on this row. Its state comes only from the Model assignment
                // and LoadModel.
                var row = (IOTagViewModel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(IOTagViewModel));
                row.Model = IOTagViewModel.CreateTag(type);
                ((IIOTag)row.Model).Address.DataType = type;
                row.LoadModel();
                string text = row.DataTypeText;
                Assert.True(rule.IsValidValue(text, out string error), text + " " + error);
                // DataType is reset to Null first, so the check below proves that the DataTypeText
                // setter restores it.
                row.DataType = DataType.Null;
                row.DataTypeText = text;
                Assert.Equal(type, row.DataType);
            }
        }

        /// <summary>
        /// Every driver in IODrives.syscfg must produce a device with one non-null default channel.
        /// </summary>
        [Fact]
        public void EveryShippedDriverCreatesItsDeviceWithADefaultChannel()
        {
            var drives = IODriveInfo.GetAllDrives();
            Assert.NotEmpty(drives);
            foreach (IODriveInfo entry in drives)
            {
                var (device, _) = CreateDevice(entry.Name);
                // Single throws unless there is exactly one channel.
                Assert.NotNull(device.Channels.Single());
            }
            // The TCP Modbus driver's default channel is a NetChannel.
            Assert.IsType<NetChannel>(CreateDevice("ModbusTCP").Device.Channels.Single());
        }

        [Fact]
        public void TagListFindsTheRegisterBrowserOfTheRowsDriver()
        {
            // As the register cell's choose button does: the row's device -> its driver's config info
            // -> IOTagConfigType. The browsers are WPF controls that cannot load here, so each named
            // type is looked up in its assembly's metadata, where it must implement IRegisterBrowser.
            var found = new Dictionary<string, string>();
            foreach (IODriveInfo entry in IODriveInfo.GetAllDrives())
            {
                // The lookup key is the device's DeviceType, which CreateDevice copies from the
                // description's Name. Drivers with no config info or no IOTagConfigType are
                // skipped.
                string browser = DeviceInfoHelper.GetDeviceConfigInfo(CreateDevice(entry.Name).Device.DeviceType)?.IOTagConfigType;
                if (string.IsNullOrEmpty(browser))
                {
                    continue;
                }
                // IOTagConfigType has the form "Namespace.Type,File.dll". parts[0] is the full
                // type name and parts[1] is the file in the test output folder.
                string[] parts = browser.Split(',');
                // PEReader reads the assembly's metadata without loading it, so WPF dependencies
                // are never resolved.
                using var pe = new System.Reflection.PortableExecutable.PEReader(File.OpenRead(Path.Combine(AppContext.BaseDirectory, parts[1])));
                var md = System.Reflection.Metadata.PEReaderExtensions.GetMetadataReader(pe);
                // Single fails unless exactly one type definition in the file has this namespace
                // and name.
                var type = md.TypeDefinitions.Select(md.GetTypeDefinition).Single(t => md.GetString(t.Namespace) + "." + md.GetString(t.Name) == parts[0]);
                // Each implemented interface handle is cast to a TypeReferenceHandle, so the
                // interface must be declared in another assembly. Only the simple name is
                // compared, not the namespace.
                Assert.Contains("IRegisterBrowser", type.GetInterfaceImplementations().Select(i => md.GetString(md.GetTypeReference((System.Reflection.Metadata.TypeReferenceHandle)md.GetInterfaceImplementation(i).Interface).Name)));
                found[entry.Name] = parts[0];
            }
            Assert.Equal("ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.TableNameBrowser", found["EAPDatabase"]);
            Assert.False(found.ContainsKey("ModbusTCP"));
            // Thirteen drivers name a register browser. The TCP Modbus driver is not one of them.
            Assert.Equal(13, found.Count);
        }

        /// <summary>
        /// The serial channel that the device dialog edits must be the same channel that is saved
        /// and reloaded with the device.
        /// </summary>
        [Fact]
        public void TheSerialChannelEditedInTheDeviceDialogIsTheOneTheDriverOpens()
        {
            // The meter's driver makes its default serial channel and opens the port that channel
            // names; the device dialog's channel list builds this view model over each serial channel.
            var (device, _) = CreateDevice("DLT645");
            device.Name = "Meter1";
            device.DeviceGroupName = "IO";
            var view = new ChannelSerialViewModel((SerialChannel)device.Channels.Single());
            // The meter driver's default channel is COM1 at 2400 baud with even parity.
            Assert.Equal(("COM1", 2400, System.IO.Ports.Parity.Even), (view.ComPort, view.BaudRate, view.Parity));
            view.ComPort = "COM7";
            view.BaudRate = 9600;
            // SaveModel writes the port and baud rate into the device's SerialChannel, which is
            // why the saved file carries COM7 and 9600.
            view.SaveModel();

            var server = new IOLinkServer();
            server.DAQManager.Devices.Add(device);
            string dir = Path.Combine(Path.GetTempPath(), "ioserial-" + Guid.NewGuid().ToString("N"));
            try
            {
                string file = Path.Combine(dir, "Modules", "IOLink.scfg");
                Assert.True(server.SaveAs(file));
                var loaded = new IOLinkServer();
                Assert.True(loaded.Load(file));
                // The runtime shows and switches channels by this key.
                Assert.Equal("COM7,9600,Even,8,One", loaded.DAQManager.Devices["Meter1"].Channels.Single().SharedKey());
            }
            finally
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        /// <summary>
        /// The device connects to a port nobody listens on, so its first connect fails. A listener
        /// then starts. Half a second later the channel must still be disconnected, and it must
        /// reach Normal within five seconds.
        /// </summary>
        [Fact]
        public void ADeviceWaitsTheRetryIntervalOfItsAdvancedSettingsInSecondsBeforeReconnecting()
        {
            var (device, _) = CreateDevice("ModbusTCP");
            device.Name = "Plc1";
            device.DeviceGroupName = "IO";
            int port = DataServiceTests.FreePort();
            // The remote port is free and no listener is started yet, so the first connect fails.
            var channel = new ChannelNetViewModel((NetChannel)device.Channels.Single()) { RemoteIP = "127.0.0.1", RemotePort = port };
            channel.SaveModel();
            // The advanced settings dialog edits the retry interval in seconds.
            var advanced = new DeviceAdvanceConfigViewModel(device) { RetryInterval = 1 };
            advanced.SaveModel();
            var server = new IOLinkServer();
            server.DAQManager.Devices.Add(device);

            string dir = Path.Combine(Path.GetTempPath(), "ioretry-" + Guid.NewGuid().ToString("N"));
            var loaded = new IOLinkServer();
            // The listener is bound to the same loopback port but not started until the device has
            // reported a fault.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port);
            try
            {
                string file = Path.Combine(dir, "Modules", "IOLink.scfg");
                Assert.True(server.SaveAs(file));
                Assert.True(loaded.Load(file));
                // Init runs before Start. Both must succeed before the device begins connecting.
                Assert.True(loaded.Init());
                Assert.True(loaded.Start());
                BaseDevice plc = loaded.DAQManager.Devices["Plc1"];
                // Nothing listens yet, so the first connect fails; the next one comes a second later.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => plc.DeviceStatus == DeviceStatus.Fault, 5000));
                listener.Start();
                // 500 ms is shorter than the one-second interval. The check below expects that no
                // retry has connected yet.
                System.Threading.Thread.Sleep(500);
                Assert.Equal(ChannelStatus.Disconnect, plc.ChannelStatus);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => plc.ChannelStatus == ChannelStatus.Normal, 5000));
            }
            finally
            {
                // The loaded server is stopped before the listener, so the device stops retrying.
                // Stop runs even if Init or Start failed.
                loaded.Stop();
                listener.Stop();
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
