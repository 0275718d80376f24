/*
 * Presents a network channel's local and remote connection settings as editable, change-notifying
 * properties. The constructor makes sure the channel has both configs, caches them, and then calls
 * `LoadModel`, which copies them into the properties and clears `IsModify`. The property setters
 * ignore values that don't change or don't pass their checks. Any other assignment sets `IsModify`
 * and raises `OnPropertyChanged`. `SaveModel` writes the properties back into the cached configs
 * and then gives the channel new `NetConfig` objects. The local role is always the opposite of the
 * remote one.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net.Sockets;

using ZALVIRIO.SCADA.IOCore.Channel;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class ChannelNetViewModel : ChannelViewModel
    {
        private NetConfig _netLocalConfigModel;

        private NetConfig _netRemoteConfigModel;

        private NetChannel _netChannel;

        /// <summary>
        /// Created in `LoadModel` and used by the `RemoteIP` and `LocalIp` setters, so those
        /// setters must not run before `LoadModel` has assigned it.
        /// </summary>
        private IsIPAddressAttribute _isIPAddressAttribute;

        /// <summary>
        /// Starting values that stay in place if the stored remote config supplies a value the
        /// setter rejects.
        /// </summary>
        private string _remoteIp = "127.0.0.1";

        private int _remotePort = 502;

        private string _localIp;

        private int _localPort;

        private NetRole _role;

        private ProtocolType _protocolType;

        [DisplayName("远端IP")]
        [AutoViewProperty("远端IP", LanguageSourceKey = "RemoteIP")]
        [IsIPAddressAttribute]
        [Required]
        public string RemoteIP
        {
            get { return _remoteIp; }
            set
            {
                // Skipping equal values means re-assigning the same address neither marks the
                // model dirty nor raises a notification.
                if (_remoteIp != value)
                {
                    // An address the attribute rejects is dropped without an error, and the
                    // previous address is kept.
                    if (!_isIPAddressAttribute.IsValid(value))
                    {
                        return;
                    }
                    _remoteIp = value;
                    IsModify = true;
                    OnPropertyChanged("RemoteIP");
                }
            }
        }

        [DisplayName("本地IP")]
        [AutoViewProperty("远端IP", LanguageSourceKey = "LocalIP")]
        public string LocalIp
        {
            get { return _localIp; }
            set
            {
                if (_localIp != value)
                {
                    // 如果不是IP 返回
                    if (!(string.IsNullOrEmpty(value)) && (!_isIPAddressAttribute.IsValid(value)))
                    {
                        return;
                    }
                    _localIp = value;
                    IsModify = true;
                    OnPropertyChanged("LocalIp");
                }
            }
        }

        [DisplayName("远端端口")]
        [AutoViewProperty("远端端口", LanguageSourceKey = "RemotePort")]
        [Range(0, 65535)]
        public int RemotePort
        {
            get { return _remotePort; }
            set
            {
                if (_remotePort != value)
                {
                    // The setter rejects only negative ports. The 65535 upper bound exists only in
                    // the `Range` attribute, so 70000 is stored by this setter.
                    if (value < 0)
                    {
                        return;
                    }
                    _remotePort = value;
                    IsModify = true;
                    OnPropertyChanged("RemotePort");
                }
            }
        }

        [DisplayName("本地端口")]
        [AutoViewProperty("本地端口", LanguageSourceKey = "LocalPort")]
        [Range(0, 65535)]
        public int LocalPort
        {
            get { return _localPort; }
            set
            {
                if (_localPort != value)
                {
                    if (value < 0)
                    {
                        return;
                    }
                    _localPort = value;
                    IsModify = true;
                    OnPropertyChanged("LocalPort");
                }
            }
        }

        [DisplayName("角色")]
        [AutoViewProperty("角色", LanguageSourceKey = "Role")]
        public NetRole Role
        {
            get { return _role; }
            set
            {
                if (_role != value)
                {
                    _role = value;
                    IsModify = true;
                    OnPropertyChanged("Role");
                }
            }
        }

        [DisplayName("协议类型")]
        [AutoViewProperty("协议类型", LanguageSourceKey = "ProtocolType")]
        [Limitative]
        public ProtocolType ProtocolType
        {
            get { return _protocolType; }
            set
            {
                if (_protocolType != value)
                {
                    _protocolType = value;
                    IsModify = true;
                    OnPropertyChanged("ProtocolType");
                }
            }
        }

        public ChannelNetViewModel(NetChannel netChannel)
            : base(netChannel)
        {
            base.LoadModel();
            // Missing configs are created before the casts and before `LoadModel` reads them. A
            // config of another type would make the cast throw `InvalidCastException`.
            if (netChannel.LocalConfig == null)
            {
                netChannel.LocalConfig = new NetConfig();
            }
            if (netChannel.RemoteConfig == null)
            {
                netChannel.RemoteConfig = new NetConfig();
            }
            _netLocalConfigModel = (NetConfig) netChannel.LocalConfig;
            _netRemoteConfigModel = (NetConfig) netChannel.RemoteConfig;
            _netChannel = netChannel;
            LoadModel();
        }

        public override void LoadModel()
        {
            // The validator is built first, because the `RemoteIP` and `LocalIp` assignments below
            // depend on it.
            _isIPAddressAttribute = new IsIPAddressAttribute();
            RemoteIP = _netRemoteConfigModel.Ip;
            RemotePort = _netRemoteConfigModel.Port;
            ProtocolType = _netRemoteConfigModel.ProtocolType;
            // `Role` and `ProtocolType` are read only from the remote config. The local role is
            // derived again when saving.
            Role = _netRemoteConfigModel.Role;
            LocalIp = _netLocalConfigModel.Ip;
            LocalPort = _netLocalConfigModel.Port;
            // Cleared last, because each setter above sets `IsModify` when the loaded value
            // differs from the current one.
            IsModify = false;
        }

        public override void SaveModel()
        {
            base.SaveModel();
            if (_netLocalConfigModel != null && _netRemoteConfigModel != null)
            {
                _netRemoteConfigModel.Ip = RemoteIP;
                _netRemoteConfigModel.Port = RemotePort;
                _netRemoteConfigModel.ProtocolType = ProtocolType;
                _netRemoteConfigModel.Role = Role;
                _netLocalConfigModel.Ip = LocalIp;
                _netLocalConfigModel.Port = LocalPort;
                // Replaces the channel's configs with new objects. After the first save, the
                // cached configs updated above are no longer the channel's own objects.
                _netChannel.RemoteConfig = new NetConfig
                {
                    Ip = RemoteIP,
                    Port = RemotePort,
                    ProtocolType = ProtocolType,
                    Role = Role,
                };
                // The local config gets no `ProtocolType`, and its role is inverted. A remote
                // `Client` gives a local `Server`, and any other remote role gives a local
                // `Client`.
                _netChannel.LocalConfig = new NetConfig
                {
                    Ip = _netLocalConfigModel.Ip,
                    Port = _netLocalConfigModel.Port,
                    Role = Role == NetRole.Client ? NetRole.Server : NetRole.Client,
                };
            }
            // Reset even when the guard skipped the copy.
            IsModify = false;
        }
    }
}
