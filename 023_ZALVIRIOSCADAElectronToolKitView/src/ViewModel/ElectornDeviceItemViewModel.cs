/*
 * Each row of the electron-device grid is backed by one ElectornDevice model, whose fields become
 * editable columns; every setter raises a change notice and sets IsModify. LoadModel fills the row
 * from the model when it is built, and SaveModel writes the editable fields back. AddArgs opens a
 * device browser over the project's SMT devices. It rejects a choice that another MES device
 * already uses, either in the parent grid's dictionary or in the shared TotalElectornDevices map.
 * It then resolves the linked BaseDevice from the project objects. Setting Device rebuilds three
 * read-only summary strings from that device: communication settings, channels and protocol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.ElectronToolKit.Model;
using ZALVIRIO.SCADA.IO.SMT;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Channel;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Channel.Serial;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.VariableBrowser;
using System.Windows;
using ZALVIRIO.SCADA.VariableBrowser.ViewModel;

namespace ZALVIRIO.SCADA.ElectronToolKitView.ViewModel
{
    public partial class ElectornDeviceItemViewModel : BaseCustomDataGridRow
    {
        #region Properity

        protected override bool IsModelMap { get; set; }

        private string _mesDeviceId;
        private string _MELLARIADeviceId;
        string _deviceName;
        string _description;
        string _deviceModel;
        string _deviceModelDesc;
        /// <summary>
        /// Owner of TotalElectornDevices, the map keyed by MesDeviceId that holds devices with a
        /// saved link; AddArgs reads it for the duplicate check.
        /// </summary>
        private DeviceInfoViewModel _deviceInfoViewModel;
        /// <summary>
        /// Project device resolved from MELLARIADeviceId; it stays null until a matching project
        /// object is found.
        /// </summary>
        private BaseDevice _device;

        /// <summary>
        /// Mes软件设备ID
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "设备编码", "MesDeviceId", MinWidth = 120)]
        public string MesDeviceId
        {
            get { return _mesDeviceId; }
            set
            {
                // The guard compares strings by value, so assigning an equal string neither
                // notifies nor marks the row modified, while any real change, even in letter case,
                // does both.
                if (value != _mesDeviceId)
                {
                    _mesDeviceId = value;
                    OnPropertyChanged(nameof(MesDeviceId));
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// SMDC软件设备Name
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "设备名称", "DeviceName", MinWidth = 120)]
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                if (value != _deviceName)
                {
                    _deviceName = value;
                    OnPropertyChanged(nameof(DeviceName));
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// SMDC软件设备型号
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "设备型号", "DeviceModel", MinWidth = 120)]
        public string DeviceModel
        {
            get { return _deviceModel; }
            set
            {
                if (value != _deviceModel)
                {
                    _deviceModel = value;
                    OnPropertyChanged(nameof(DeviceModel));
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// SMDC软件设备型号描述
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "型号描述", "DeviceModelDesc", MinWidth = 120)]
        public string DeviceModelDesc
        {
            get { return _deviceModelDesc; }
            set
            {
                if (value != _deviceModelDesc)
                {
                    _deviceModelDesc = value;
                    OnPropertyChanged(nameof(DeviceModelDesc));
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// 关联SMDC设备ID
        /// </summary>
        [CustomDatagridCol(ColumnType.ChooseAddButton, "SMDC设备名称", "MELLARIADeviceId", ChooseButtonCommand = "AddArgCommand", DeleteButtonCommand = "DeletArgCommand", MinWidth = 220)]
        public string MELLARIADeviceId
        {
            get { return _MELLARIADeviceId; }
            set
            {
                if (value != _MELLARIADeviceId)
                {
                    _MELLARIADeviceId = value;
                    OnPropertyChanged(nameof(MELLARIADeviceId));
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// This property carries no grid column attribute, so it is not shown as a column; it only
        /// feeds the three summary columns below.
        /// </summary>
        public BaseDevice Device
        {
            get
            {
                return _device;
            }
            set
            {
                if (value != _device)
                {
                    _device = value;
                    OnPropertyChanged(nameof(Device));

                    // A null device makes all three builders return an empty string, so unlinking
                    // through this setter blanks the summaries; each result passes through its own
                    // setter and raises its own notice.
                    DeviceComInfo = JoinDeviceComInfo();

                    Channels = JoinChannels();

                    Protocol = JoinProtocol();

                    IsModify = true;
                }
            }
        }

        private string _deviceComInfo;

        /// <summary>
        /// Comma-joined timing and fault settings of Device, set only from the Device setter and
        /// ClearArgs.
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "设备配置", "DeviceComInfo", MinWidth = 120)]
        public string DeviceComInfo
        {
            get { return _deviceComInfo; }
            set
            {
                if (_deviceComInfo != value)
                {
                    _deviceComInfo = value;
                    OnPropertyChanged(nameof(DeviceComInfo));
                    IsModify = true;
                }
            }

        }

        private string _channels;

        /// <summary>
        /// Comma-joined description of Device's channels as built by JoinChannels.
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "通道信息", "Channels", MinWidth = 120)]
        public string Channels
        {
            get { return _channels; }
            set
            {
                if (_channels != value)
                {
                    _channels = value;
                    OnPropertyChanged(nameof(Channels));
                    IsModify = true;
                }
            }

        }

        private string _protocol;

        [CustomDatagridCol(ColumnType.TextBox, "设备协议", "Protocol", MinWidth = 120)]
        public string Protocol
        {
            get { return _protocol; }
            set
            {
                if (_protocol != value)
                {
                    _protocol = value;
                    OnPropertyChanged(nameof(Protocol));
                    IsModify = true;
                }
            }

        }

        /// <summary>
        /// 描述
        /// </summary>
        [CustomDatagridCol(ColumnType.BigTextBox, "描述", "Description", MinWidth = 150)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// These names appear as strings in the MELLARIADeviceId column attribute
        /// (ChooseButtonCommand, DeleteButtonCommand), so a rename must be matched there or the
        /// column buttons lose their commands.
        /// </summary>
        public UICommand DeletArgCommand { get; set; }
        public UICommand AddArgCommand { get; set; }

        #endregion

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="electornDevice">数据</param>
        public ElectornDeviceItemViewModel(ElectornDevice electornDevice, DeviceInfoViewModel deviceInfoViewModel)
        {

            // A null model is replaced by an empty ElectornDevice, so LoadModel always has a model
            // to read and every row has something to save into.
            if (electornDevice == null)
            {
                electornDevice = new ElectornDevice();
            }
            // The owner and commands are set before LoadModel, because loading may set Device and
            // later AddArgs needs the owner's shared map.
            _deviceInfoViewModel = deviceInfoViewModel;
            Model = electornDevice;
            AddArgCommand = new UICommand(new DelegateCommand(AddArgs));
            DeletArgCommand = new UICommand(new DelegateCommand(ClearArgs));
            LoadModel();

        }
        private bool IsUnique(string value)
        {
            return true;
        }

        /// <summary>
        /// 选择变量绑定的设备
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object AddArgs(object[] paremeters)
        {
            string mellariaDeviceId;
            // The project object stored under "IO" supplies both the device group names and the
            // device list.
            DAQManager dAQManager = ServerHostManager.GetServerHost().Project.Objects["IO"] as DAQManager;
            Dictionary<string, object> sourceObject = new Dictionary<string, object>();
            // Builds the browser source as group name → list of only the SMTDevice instances in
            // that group; a group with no SMT devices still appears with an empty list, and a
            // repeated group name would make Dictionary.Add throw.
            foreach (var deviceGroupName in dAQManager.DeviceGroupNames)
            {
                List<BaseDevice> baseDevices = new List<BaseDevice>();
                foreach (var device in dAQManager.Devices)
                {
                    if (deviceGroupName.Name == device.DeviceGroupName && device is SMTDevice)
                    {
                        baseDevices.Add(device);
                    }

                }
                sourceObject.Add(deviceGroupName.Name, baseDevices);
            }
            Dictionary<Type, SourceTypeModel> sourceTypeModels = new Dictionary<Type, SourceTypeModel>();
            // The column-to-property map from GetSourceType is registered for BaseDevice, which
            // all listed entries are.
            sourceTypeModels.Add(typeof(BaseDevice), new SourceTypeModel() { ColAndProperty = GetSourceType() });

            VariableBrowserWindow variableBrowserWindow = new VariableBrowserWindow();

            // The current link is handed to the browser along with the tree, so the existing
            // selection is available to it.
            variableBrowserWindow.Init(sourceObject, sourceTypeModels, MELLARIADeviceId, true);
            // Only a result that converts to true continues; closing or cancelling the window
            // leaves the link and Device unchanged.
            if (Convert.ToBoolean(ScadaWindowManager.ShowWindow(new MellariaWindowSetting
            {
                Title = "设备浏览器",
                Height = 650,
                Width = 900,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = variableBrowserWindow
            })))
            {
                string deviceId = variableBrowserWindow.Path;
                mellariaDeviceId = string.Empty;
                // The browser path may hold several entries separated by ';', and only the first
                // is kept: "DevA;DevB" gives "DevA", and "DevA" stays "DevA".
                if (deviceId.Contains(";"))
                {
                    mellariaDeviceId = deviceId.Split(';').FirstOrDefault();
                }
                else
                {
                    mellariaDeviceId = deviceId;
                }

                // The parent saves first, so its dictionary is rebuilt from every row's current
                // edits, keyed by MesDeviceId, before it is searched for duplicates.
                this.Parent.SaveModel();
                // With no parent dictionary there is nothing to compare against, so the choice is
                // taken directly.
                if (Parent.Model == null)
                {
                    MELLARIADeviceId = mellariaDeviceId;
                }
                else
                {
                    // If the parent model is some other type, neither branch assigns, and the link
                    // stays as it was.
                    if (Parent.Model is Dictionary<string, ElectornDevice> dictDevices)
                    {
                        // FirstOrDefault on a dictionary yields a default KeyValuePair whose Value
                        // is null when nothing matches, so curItem is null unless another MES
                        // device in this grid already uses the chosen id.
                        var curItem = dictDevices
                            .Where(m => m.Value.MELLARIADeviceId == mellariaDeviceId &&
                                        m.Value.MesDeviceId != this.MesDeviceId).FirstOrDefault().Value;
                        // The same search in the shared map finds saved links held by other MES
                        // devices, including ones not loaded into this grid.
                        var oldItem = _deviceInfoViewModel.TotalElectornDevices
                            .Where(m => m.Value.MELLARIADeviceId == mellariaDeviceId &&
                                        m.Value.MesDeviceId != this.MesDeviceId).FirstOrDefault().Value;
                        //判断SMDCDeviceId是否被关联
                        if (curItem == null && oldItem == null)
                        {
                            MELLARIADeviceId = mellariaDeviceId;
                        }
                        else
                        {
                            // On a duplicate the old link is kept, and the lookup below then
                            // resolves the same device as before.
                            ScadaWindowManager.ShowMessage("关联SMDC设备不能重复!");
                        }
                    }
                }

                // Device changes only when the id is non-blank and names an existing project
                // object; otherwise the previous Device and its summaries remain.
                if (!string.IsNullOrWhiteSpace(MELLARIADeviceId) &&
                    ServerHostManager.GetServerHost().Project.Objects.ContainsKey(MELLARIADeviceId))
                {
                    Device = ServerHostManager.GetServerHost().Project.Objects[MELLARIADeviceId] as BaseDevice;
                }
            }

            return null;
        }

        /// <summary>
        /// Keys are the column headers the browser shows, and values are the names of the device
        /// properties read for each column.
        /// </summary>
        private Dictionary<string, string> GetSourceType()
        {
            var names = new Dictionary<string, string>
            {

                {"设备名", "Name"},
                {"设备类型","DeviceType" },
                {"是否启用","Enable" },
                {"读写方式","ReadWriteMode" },
                {"设备协议","ProtocolConfig" },
                {"描述", "Description"},
            };
            return names;
        }

        /// <summary>
        /// Unlinks the row by blanking the id and the three summaries; the values reach the model
        /// only when SaveModel runs.
        /// </summary>
        private object ClearArgs(object[] paremeters)
        {

            MELLARIADeviceId = string.Empty;
            DeviceComInfo = string.Empty;
            Channels = string.Empty;
            Protocol = string.Empty;

            return null;
        }

        public override void LoadModel()
        {
            if (Model == null)
            {
                return;
            }
            var item = Model as ElectornDevice;
            // Every load produces a new row name of "S", the generated id text with '-' turned
            // into '_', and "T", so "ab-cd" becomes "Sab_cdT"; the name saved into the model is
            // not read back here.
            Name = "S" + GenerateUid.GenerateGuid().ToString().Replace("-", "_") + "T";
            MesDeviceId = item.MesDeviceId;
            MELLARIADeviceId = item.MELLARIADeviceId;
            DeviceName = item.DeviceName;
            Description = item.Description;
            // Device is looked up after MELLARIADeviceId is set, so the display strings match the
            // stored link.
            if (!string.IsNullOrWhiteSpace(MELLARIADeviceId) &&
                ServerHostManager.GetServerHost().Project.Objects.ContainsKey(MELLARIADeviceId))
            {
                Device = ServerHostManager.GetServerHost().Project.Objects[MELLARIADeviceId] as BaseDevice;
            }

            DeviceModel = item.DeviceModel;
            DeviceModelDesc = item.DeviceModelDesc;
        }

        public override void SaveModel()
        {
            // A model of any other type is logged and skipped, so nothing is written.
            var dics = Model as ElectornDevice;
            if (dics == null)
            {
                Logger.Info("Model is Null");
                return;
            }

            try
            {
                // The display strings are not written back; they are rebuilt
                // from the project each load.
                dics.Name = Name;
                dics.DeviceModelDesc = DeviceModelDesc;
                dics.MesDeviceId = MesDeviceId;
                dics.MELLARIADeviceId = MELLARIADeviceId;
                dics.DeviceModel = DeviceModel;
                dics.DeviceName = DeviceName;
                dics.Description = Description;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so fields assigned before the failure stay
                // written.
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// 拼接设备通信信息
        /// </summary>
        /// <returns></returns>
        public string JoinDeviceComInfo()
        {
            string joinResult = "";

            if (Device != null)
            {
                // Eight values are joined in a fixed order: timeout, delay, command interval, then
                // the five fault settings. For example, 1000, 500 and 50 followed by the fault
                // values gives "1000,500,50,…"; readers of this text rely on that order.
                joinResult = $"{Device.Timeout}," + //通信超时
                         $"{Device.DelayTime}," +   //轮询周期
                         $"{Device.CommandInterval}," + //命令间隔
                         $"{Device.FaultConfig.ErrorCounts}," + //故障次数
                         $"{Device.FaultConfig.HandleType}," + //额外处理机制
                         $"{Device.FaultConfig.RetryInterval}," + //重试间隔
                         $"{Device.FaultConfig.CommandRetryCount}," + //单地址重试次数
                         $"{Device.FaultConfig.Duration}"; //持续时间
            }
            return joinResult;
        }

        public string JoinChannels()
        {
            string channelJoinResult = "";
            // A missing device, a missing channel list or an empty list all give "".
            if (Device?.Channels?.Count > 0)
            {
                for (int i = 0; i < Device.Channels.Count; i++)
                {
                    // Network channels are formatted by JoinNetChannelInfo, and a comma is
                    // appended after each channel.
                    if (Device.Channels[i] is NetChannel)
                    {
                        channelJoinResult += JoinNetChannelInfo(i) + ",";
                    }

                    if (Device.Channels[i] is SerialChannel)
                    {
                        // Serial channels contribute their name, the ToString text of their local
                        // SerialConfig and their description, each followed by a comma.
                        var channel = (SerialChannel)Device.Channels[i];
                        var channelConfig = (SerialConfig)channel.LocalConfig;

                        channelJoinResult += $"{channel.Name}," +
                                             $"{channelConfig}," +
                                             $"{channel.Description},";
                    }

                    if (Device.Channels[i] is VirtualChannel)
                    {
                        channelJoinResult = JoinVirtualChannelInfo();
                    }
                }
            }

            // All trailing commas are stripped, including those left by empty parts:
            // "ch1,cfg,desc," becomes "ch1,cfg,desc", and "ch1,cfg,," becomes "ch1,cfg".
            while (channelJoinResult.Length > 0 &&
                   channelJoinResult.LastIndexOf(',') == channelJoinResult.Length - 1)
            {
                channelJoinResult = channelJoinResult.Remove(channelJoinResult.Length - 1, 1);
            }
            return channelJoinResult;
        }

        private string JoinNetChannelInfo(int i)
        {
            var channel = (NetChannel)Device.Channels[i];
            var channelRemoteConfig = (NetConfig)channel.RemoteConfig;
            var channelLocalConfig = (NetConfig)channel.LocalConfig;
            // The remote part is the Ip followed by ",port," when Port is non-zero, or by "," when
            // it is zero. For Ip "A", Port 502 gives "A,502," and Port 0 gives "A,"; an empty Ip
            // contributes nothing.
            string remoteIpandPort = channelRemoteConfig.Ip;
            if (!string.IsNullOrEmpty(remoteIpandPort))
            {
                remoteIpandPort += channelRemoteConfig.Port != 0 ? "," + channelRemoteConfig.Port + "," : ",";
            }
            // The local config is read with a null-conditional, so a channel without one adds no
            // local part.
            string localIpandPort = channelLocalConfig?.Ip;
            if (!string.IsNullOrEmpty(localIpandPort))
            {
                localIpandPort += channelLocalConfig.Port != 0 ? "," + channelLocalConfig.Port + "," : ",";
            }
            // The result is name, remote part, local part, the remote Role, the remote
            // ProtocolType and the description; the parts already end in commas, so no extra
            // separator is added.
            return $"{channel.Name},{remoteIpandPort}{localIpandPort}{channelRemoteConfig.Role},{channelRemoteConfig.ProtocolType},{channel.Description}";
        }

        private string JoinVirtualChannelInfo()
        {
            string joinResult = "";
            if (Device?.Channels?.Count > 0)
            {
                // Reads the first VirtualChannel among the device's channels.
                var channelItem = Device.Channels.OfType<VirtualChannel>().First();
                // A virtual channel with no name contributes "" even if it has a description.
                if (channelItem.Name == null || channelItem.Name == "")
                {
                    return joinResult;
                }


                // The result is the name alone when the description is empty, or
                // "name,description" otherwise.
                if (channelItem.Description == null || channelItem.Description == "")
                {
                    joinResult = $"{channelItem.Name}";
                }
                else
                {
                    joinResult = $"{channelItem.Name},{channelItem.Description}";
                }
            }
            return joinResult;
        }

        public string JoinProtocol()
        {
            string joinResult = "";

            // The text is the ProtocolConfig's own ToString, or "" when there is no device or no
            // protocol config.
            if (Device?.ProtocolConfig != null)
            {
                joinResult = Device.ProtocolConfig.ToString();
            }
            return joinResult;
        }
    }
}
