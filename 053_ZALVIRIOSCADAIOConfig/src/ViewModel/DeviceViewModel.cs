/*
 * Wraps one BaseDevice as an editable row of the device grid, copying its fields into notifying
 * properties on load and writing the edited ones back on save. The constructor records the parent
 * grid. LoadModel then fills the read/write mode table, the four redundancy tag names and the
 * remaining fields, and builds the redundancy channel and device sub-view-models. FirstLoad stays
 * true until loading finishes, so a name set during loading skips the duplicate check and rename
 * notifications. Setters raise change notification and most of them mark IsModify, which LoadModel
 * and SaveModel both reset. Communication parameters, channels and protocol are flattened into
 * comma-joined display strings that are only read from Device, never written back.
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.IOConfig.ViewModel.Redundancy;
using ZALVIRIO.SCADA.IOCore.Channel;
using System.Collections.Generic;
using System;
using System.Linq;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Channel.Serial;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class DeviceViewModel : BaseCustomDataGridRow, ICollectionViewModel
    {
        #region
        private string switchChannelTag;//冗余通道切换变量
        private string workChannelTag;//冗余通道工作变量

        private string switchDeviceTag;//冗余设备切换变量
        private string workDeviceTag;//冗余设备工作变量
        #endregion

        #region 属性绑定

        private long _identity;
        private string _AssetsCode;
        private string _mesModel;
        private bool _manualHandle;
        private string _script;
        #endregion

        /// <summary>
        /// 父ViewModel
        /// </summary>
        private BaseViewModel _parent;
        /// <summary>
        /// Besides storing the parent, the setter caches it as DeviceDataGridViewModel. A parent of
        /// any other type leaves that property null, which turns off the duplicate-name check and
        /// the rename notifications in the Name setter.
        /// </summary>
        public override BaseViewModel Parent
        {
            get { return _parent; }
            set
            {
                if (_parent != value)
                {
                    _parent = value;
                    if (value == null)
                    {
                        DeviceDataGridViewModel = null;
                    }
                    else
                    {
                        DeviceDataGridViewModel = Parent as DeviceDataGridViewModel;
                    }
                }
            }
        }
        /// <summary>
        /// 父ViewModel
        /// </summary>
        public DeviceDataGridViewModel DeviceDataGridViewModel { get; set; }

        /// <summary>
        /// 冗余通道ViewModel
        /// </summary>
        public RddcChannelViewModel RddcChannelViewModel { get; set; }

        /// <summary>
        /// 冗余设备ViewModel
        /// </summary>
        public RddcDeviceViewModel RddcDeviceViewModel { get; set; }

        /// <summary>
        /// 是否参考模型
        /// </summary>
        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// 设备
        /// </summary>
        public BaseDevice Device { get; set; }
        /// <summary>
        /// Validator used by the Name setter; a value it rejects is dropped without any
        /// notification, so the row keeps its old name.
        /// </summary>
        IsNameAttribute isNameAttribute = new IsNameAttribute();


        /// <summary>
        ///  首次加载标志
        /// </summary>
        public bool FirstLoad { get; set; } = true;
        /// <summary>
        /// DeviceViewModel
        /// </summary>
        public DeviceViewModel(DeviceDataGridViewModel deviceDataGridViewModel, BaseDevice device)
        {
            Parent = deviceDataGridViewModel;
            FirstLoad = true;
            Model = device;
            // Model and Device refer to the same object, and LoadModel reads only Device, so
            // Device must be assigned before LoadModel runs.
            Device = device;
            LoadModel();
        }
       
        /// <summary>
        /// 从Device加载模型
        /// </summary>
        public override void LoadModel()
        {
            // GetInfoFromDevice indexes this table with the device's ReadWriteMode, so it has to
            // be filled before that call.
            DicRWMode = EnumHelper.ConvertEnumToDictionary<ReadWriteMode, int, string>();
            SwitchChannelTag = Device.SwitchChannelTag;
            WorkChannelTag = Device.WorkChannelTag;
            SwitchDeviceTag = Device.SwitchDeviceTag;
            WorkDeviceTag = Device.WorkDeviceTag;

            GetInfoFromDevice();
            // The redundancy sub-view-models are rebuilt on every LoadModel call, and each
            // receives this row and the same Device.
            RddcChannelViewModel = new RddcChannelViewModel(this, Device);
            RddcChannelViewModel.LoadModel();
            RddcDeviceViewModel = new RddcDeviceViewModel(this, Device);
            RddcDeviceViewModel.LoadModel();
            // Clearing FirstLoad and IsModify last undoes the side effects of the setters above,
            // which mark the row modified. A later LoadModel call runs with FirstLoad already
            // false, so a changed Name then goes through the duplicate check and the rename
            // notifications.
            FirstLoad = false;
            IsModify = false;
        }

        /// <summary>
        /// Copies the device's fields into the bound properties and rebuilds the three display
        /// strings. RWModeText and RWModeSelectVaue set each other: if mode key 1 has label L,
        /// setting the text to L looks up key 1, and setting the key writes L back. The text setter
        /// sees no change, so the pair settles after one round trip.
        /// </summary>
        public void GetInfoFromDevice()
        {
            Identity = Device.Identity;
            Name = Device.Name;
            DeviceType = Device.DeviceType;
            AssetsCode = Device.AssetsCode;
            MesModel = Device.MesModel;
            ManualHandle = Device.ManualHandle;
            Script = Device.Script;
            Enable = Device.Enable;
            RWModeText = DicRWMode[(int)Device.ReadWriteMode];
            RWModeSelectVaue = (int)Device.ReadWriteMode;
            DeviceComInfo = JoinDeviceComInfo();
            Channels = JoinChannels();
            Protocol = JoinProtocol();
            Description = Device.Description;
        }

        /// <summary>
        /// Writes back only the editable fields; Identity, DeviceType and the three joined display
        /// strings are derived from Device and are not copied back. The redundancy sub-view-models
        /// save after the row's own fields.
        /// </summary>
        public override void SaveModel()
        {
            Device.Name = Name;
            Device.Enable = Enable;
            Device.ReadWriteMode = (ReadWriteMode)RWModeSelectVaue;
            Device.Description = Description;
            Device.AssetsCode = AssetsCode;
            Device.MesModel = MesModel;
            Device.SwitchChannelTag = SwitchChannelTag;
            Device.WorkChannelTag = WorkChannelTag;
            Device.SwitchDeviceTag = SwitchDeviceTag;
            Device.WorkDeviceTag = WorkDeviceTag;
            Device.ManualHandle = ManualHandle;
            Device.Script = Script;
            RddcChannelViewModel?.SaveModel();
            RddcDeviceViewModel?.SaveModel();
            IsModify = false;
        }


        /// <summary>
        /// 冗余通道切换变量
        /// </summary>
        [ReferenceAttribute("冗余通道切换变量")]
        public string SwitchChannelTag
        {
            get { return switchChannelTag; }
            set
            {
                // The four redundancy tag properties follow the same pattern: compare, notify,
                // mark modified. LoadModel seeds them from Device and SaveModel copies them back.
                if (value != switchChannelTag)
                {
                    switchChannelTag = value;
                    OnPropertyChanged(nameof(SwitchChannelTag));
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// 冗余通道工作变量
        /// </summary>
        [ReferenceAttribute("冗余通道工作变量")]
        public string WorkChannelTag
        {
            get { return workChannelTag; }
            set
            {
                if (value != workChannelTag)
                {
                    workChannelTag = value;
                    OnPropertyChanged(nameof(WorkChannelTag));
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// 冗余设备切换变量
        /// </summary>
        [ReferenceAttribute("冗余设备切换变量")]
        public string SwitchDeviceTag
        {
            get { return switchDeviceTag; }
            set
            {
                if (value != switchDeviceTag)
                {
                    switchDeviceTag = value;
                    OnPropertyChanged(nameof(SwitchDeviceTag));
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// 冗余设备工作变量
        /// </summary>
        [ReferenceAttribute("冗余设备工作变量")]
        public string WorkDeviceTag
        {
            get { return workDeviceTag; }
            set
            {
                if (value != workDeviceTag)
                {
                    workDeviceTag = value;
                    OnPropertyChanged(nameof(WorkDeviceTag));
                    IsModify = true;
                }
            }
        }
        #region 设备信息
        /// <summary>
        /// Identity, ManualHandle, Script and DeviceType raise notifications but leave IsModify
        /// unchanged; SaveModel still copies ManualHandle and Script back.
        /// </summary>
        public long Identity
        {
            get { return _identity; }
            set
            {
                if (_identity != value)
                {
                    _identity = value;
                    OnPropertyChanged(nameof(Identity));
                }
            }
        }

        public string AssetsCode
        {
            get { return _AssetsCode; }
            set
            {
                if (value != _AssetsCode)
                {
                    _AssetsCode = value;
                    OnPropertyChanged(nameof(AssetsCode));
                    IsModify = true;
                }
            }
        }

        public string MesModel
        {
            get { return _mesModel; }
            set
            {
                if (value != _mesModel)
                {
                    _mesModel = value;
                    OnPropertyChanged(nameof(MesModel));
                    IsModify = true;
                }
            }
        }

        public bool ManualHandle
        {
            get { return _manualHandle; }
            set
            {
                if (value != _manualHandle)
                {
                    _manualHandle = value;
                    OnPropertyChanged(nameof(ManualHandle));
                }
            }
        }
        public string Script
        {
            get { return _script; }
            set
            {
                if (value != _script)
                {
                    _script = value;
                    OnPropertyChanged(nameof(Script));
                }
            }
        }

        private string _name;
        /// <summary>
        /// 设备名称
        /// </summary>
        public override string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    if (!isNameAttribute.IsValid(value))
                    {
                        return;
                    }
                    // The duplicate check runs only after loading and only when the row already
                    // had a name, so the first name given to a blank row is not compared against
                    // ChildViewModels. A duplicate is dropped silently.
                    if (!FirstLoad && !string.IsNullOrEmpty(_name) && DeviceDataGridViewModel != null && DeviceDataGridViewModel.JudgeExistDevice(DeviceDataGridViewModel.ChildViewModels, value))
                    {
                        return;
                    }
                    // The previous name is kept so the grid handlers receive both the old and the
                    // new name.
                    var pre = _name;
                    // Both the base Name and the local field are updated, so code reading either
                    // one sees the new value.
                    base.Name = value;
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                    IsModify = true;
                    // Tested after _name is reassigned, so this checks the new value; during
                    // loading neither handler fires.
                    if (!FirstLoad && !string.IsNullOrEmpty(_name))
                    {
                        DeviceDataGridViewModel?.ModifyTagNameHandler(pre, value);
                        DeviceDataGridViewModel?.DeviceNameChangeHandler(new NameChangedArgs(pre, value) { });
                    }
                }
            }
        }
        public override void Replace(string oldName, string newName)
        {

        }

        private string _deviceType;
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (_deviceType != value)
                {
                    _deviceType = value;
                    OnPropertyChanged(nameof(DeviceType));
                }
            }
        }

        private bool _enable;
        /// <summary>
        /// 是否启用
        /// </summary>
        public bool Enable
        {
            get { return _enable; }
            set
            {
                if (_enable != value)
                {
                    _enable = value;
                    OnPropertyChanged(nameof(Enable));
                    IsModify = true;
                }
            }
        }

        private Dictionary<int, string> _dicRWMode = new Dictionary<int, string>();
        public Dictionary<int, string> DicRWMode
        {
            get { return _dicRWMode; }
            set
            {
                if (_dicRWMode != value)
                {
                    _dicRWMode = value;
                    OnPropertyChanged(nameof(DicRWMode));
                }
            }
        }

        private string _rWModeText;
        public string RWModeText
        {
            get { return _rWModeText; }
            set
            {
                if (_rWModeText != value)
                {
                    // An empty text is not stored; the key lookup below then re-selects the mode
                    // of the text already held.
                    if (value != "")
                    {
                        _rWModeText = value;
                    }
                    // A text not present in DicRWMode matches nothing, and FirstOrDefault returns
                    // the default pair, whose key is 0.
                    RWModeSelectVaue = DicRWMode.FirstOrDefault(m => m.Value == _rWModeText).Key;
                    OnPropertyChanged(nameof(RWModeText));
                }
            }
        }
        private int _rWModeSelectValue;
        public int RWModeSelectVaue
        {
            get { return _rWModeSelectValue; }
            set
            {
                // There is no equality check here, so every assignment, even of the same key,
                // raises notification and marks the row modified. The RWModeText write keeps the
                // label in step with the key.
                _rWModeSelectValue = value;
                OnPropertyChanged(nameof(RWModeSelectVaue));
                RWModeText = DicRWMode[_rWModeSelectValue];
                IsModify = true;
                OnPropertyChanged(nameof(RWModeSelectVaue));
            }
        }



        private string _deviceComInfo;
        /// <summary>
        /// 设备通信参数
        /// </summary>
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
        /// 通道
        /// </summary>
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
        /// <summary>
        /// 协议
        /// </summary>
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

        private string _description;
        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                    IsModify = true;
                }
            }
        }
        #endregion

        #region method
        /// <summary>
        /// 拼接设备参数
        /// </summary>
        /// <returns></returns>
        public string JoinDeviceComInfo()
        {
            string deviceComInfo = "";
            if (Device != null)
            {
                // Eight values in fixed order: three device timings, then five fault settings. For
                // example, Timeout 1000, DelayTime 0, CommandInterval 50 and fault settings 3, H,
                // 500, 2, 60 give "1000,0,50,3,H,500,2,60".
                deviceComInfo = $"{Device.Timeout},{Device.DelayTime},{Device.CommandInterval},{Device.FaultConfig.ErrorCounts},{Device.FaultConfig.HandleType},{Device.FaultConfig.RetryInterval},{Device.FaultConfig.CommandRetryCount},{Device.FaultConfig.Duration}";
            }
            return deviceComInfo;
        }

        /// <summary>
        /// 拼接设备通道
        /// </summary>
        /// <returns></returns>
        public string JoinChannels()
        {
            string channelInfo = "";
            if (Device?.Channels?.Count > 0)
            {
                // Each network or serial channel adds its fields followed by a comma. A virtual
                // channel replaces everything gathered so far with JoinVirtualChannelInfo's
                // result, which has no trailing comma.
                for (int i = 0; i < Device.Channels.Count; i++)
                {
                    if (Device.Channels[i] is NetChannel)
                    {
                        channelInfo += JoinNetChannelInfo(i) + ",";
                    }
                    if (Device.Channels[i] is SerialChannel)
                    {
                        var channel = (SerialChannel)Device.Channels[i];
                        var config = (SerialConfig)channel.LocalConfig;
                        // Serial entries are the channel name, the local config's text and the
                        // description.
                        channelInfo += $"{channel.Name},{config.ToString()},{channel.Description},";
                    }
                    if (Device.Channels[i] is IOCore.Channel.VirtualChannel)
                    {
                        channelInfo = JoinVirtualChannelInfo();
                    }
                }
                // Strips every trailing comma, not just one, so empty trailing fields vanish too.
                // A serial channel named C1 with config text T and an empty description yields
                // "C1,T,,", which ends as "C1,T".
                while (channelInfo.Length > 0 && channelInfo.LastIndexOf(',') == channelInfo.Length - 1)
                {
                    channelInfo = channelInfo.Remove(channelInfo.Length - 1, 1);
                }
            }
            return channelInfo;
        }

        /// <summary>
        /// Builds the name, the remote address, the local address, then role and protocol type
        /// (both taken from the remote config), then the description.
        /// </summary>
        private string JoinNetChannelInfo(int i)
        {
            string netChannelInfo = "";

            var channel = (NetChannel)Device.Channels[i];
            var channelRemoteConfig = (NetConfig)channel.RemoteConfig;
            var channelLocalConfig = (NetConfig)channel.LocalConfig;
            string remoteIpandPort = channelRemoteConfig.Ip;
            // An address contributes "ip,port," when both are set, "ip," when the port is 0, and
            // nothing when the Ip is empty, even if a port is set. For example, remote Ip A with
            // port 502 and an empty local Ip give "N,A,502,Role,Type,Desc".
            if (!string.IsNullOrEmpty(remoteIpandPort) && channelRemoteConfig.Port != 0)
            {
                remoteIpandPort = remoteIpandPort + "," + channelRemoteConfig.Port.ToString() + ",";
            }
            else if (!string.IsNullOrEmpty(remoteIpandPort))
            {
                remoteIpandPort += ",";
            }
            string localIpandPort = channelLocalConfig.Ip;
            if (!string.IsNullOrEmpty(localIpandPort) && channelLocalConfig.Port != 0)
            {
                localIpandPort = localIpandPort + "," + channelLocalConfig.Port.ToString() + ",";
            }
            else if (!string.IsNullOrEmpty(localIpandPort))
            {
                localIpandPort += ",";
            }
            netChannelInfo += $"{Device.Channels[i].Name},{remoteIpandPort}{localIpandPort}{channelRemoteConfig.Role},{channelRemoteConfig.ProtocolType},{Device.Channels[i].Description}";
            return netChannelInfo;
        }

        private string JoinVirtualChannelInfo()
        {
            string channelInfo = "";
            if (Device?.Channels?.Count > 0)
            {
                // Always reads the first virtual channel, whatever index the caller was iterating.
                var channel = Device.Channels.Values.OfType<VirtualChannel>().FirstOrDefault();
                // No virtual channel, or one with no name, yields an empty string. A missing
                // description drops the second field, so no trailing comma is produced.
                if (channel == null || channel.Name == null || channel.Name == "")
                {
                    return channelInfo;
                }
                if (channel.Description == null || channel.Description == "")
                {
                    channelInfo = $"{channel.Name}";
                }
                else
                {
                    channelInfo = $"{channel.Name},{channel.Description}";
                }
            }
            return channelInfo;
        }

        /// <summary>
        /// 拼接设备协议
        /// </summary>
        /// <returns></returns>
        public string JoinProtocol()
        {
            string protocol = "";
            if (Device?.ProtocolConfig != null)
            {
                // The display text is whatever the protocol config's own ToString returns.
                protocol = Device.ProtocolConfig.ToString();
            }
            return protocol;
        }

        /// <summary>
        /// Collects reference targets: the device's channels that implement IRefObject, plus the
        /// values of the tree node with the same Name under the grandparent device group. If the
        /// grandparent is not a DeviceGroupTreeNodeViewModel, or no node matches, only the channels
        /// are returned. With no channels the list starts empty rather than null.
        /// </summary>
        public List<IRefObject> GetValues()
        {
            var list = (Parent.Parent as DeviceGroupTreeNodeViewModel)?.ChildViewModels?.Where(t => t.Name == Name).FirstOrDefault() as DeviceTreeNodeViewModel;
            var itemRefList = Device?.Channels?.Values?.ToList()?.OfType<IRefObject>()?.ToList() ?? new List<IRefObject>();
            if (list != null)
            {
                itemRefList.AddRange(list.GetValues());
            }
            return itemRefList;
        }

        #endregion

    }
}
