/*
 * Edits an OPC UA device's protocol settings as bindable properties. LoadModel casts the device's
 * ProtocolConfig to OpcUAConfig, splits its UAUrl into host, port and service name, and copies the
 * remaining fields. SaveModel rebuilds the URL and writes every field back into that same object.
 * Every setter marks IsModify only when the value really changes, and both methods end by clearing
 * it.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.IO.OPCUA;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;

namespace ZALVIRIO.SCADA.IO.OPCUAConfig.ViewModel
{
    /// <summary>
    /// OPC UA 设备配置：服务器地址、端口和服务名称组成 OpcUAConfig.UAUrl（opc.tcp://地址:端口/服务名称），
    /// 登入方式的序号即 LoginMode
    /// </summary>
    public class OpcUaConfigViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// Assigned by LoadModel and written by SaveModel, so LoadModel must run before SaveModel.
        /// </summary>
        private OpcUAConfig _opcUaConfig;

        public OpcUaConfigViewModel(BaseDevice device)
            : base(device)
        {
        }

        private string _serverHost;
        [DisplayName("服务器地址")]
        [Required]
        public string ServerHost
        {
            get => _serverHost;
            set
            {
                // Setting an equal value raises no notification and leaves IsModify unchanged;
                // every property below follows the same pattern.
                if (value != _serverHost)
                {
                    _serverHost = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(ServerHost));
                }
            }
        }

        private string _uaServerName;
        [DisplayName("服务名称")]
        public string UAServerName
        {
            get => _uaServerName;
            set
            {
                if (value != _uaServerName)
                {
                    _uaServerName = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(UAServerName));
                }
            }
        }

        private int _port;
        [DisplayName("端口")]
        [AutoViewProperty("端口", LanguageSourceKey = "Port")]
        [Required]
        [Range(1, 65535)]
        public int Port
        {
            get => _port;
            set
            {
                if (value != _port)
                {
                    _port = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(Port));
                }
            }
        }

        private UpdateType _updateType;
        [DisplayName("更新方式")]
        public UpdateType UpdateType
        {
            get => _updateType;
            set
            {
                if (value != _updateType)
                {
                    _updateType = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(UpdateType));
                }
            }
        }

        private int _selectedIndexLoginMode;
        /// <summary>
        /// 登入方式：0 无，1 用户登入，2 证书登入（LoginMode 的值）
        /// </summary>
        public int SelectedIndexLoginMode
        {
            get => _selectedIndexLoginMode;
            set
            {
                if (value != _selectedIndexLoginMode)
                {
                    _selectedIndexLoginMode = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(SelectedIndexLoginMode));
                }
            }
        }

        private string _userName;
        [DisplayName("用户名")]
        public string UserName
        {
            get => _userName;
            set
            {
                if (value != _userName)
                {
                    _userName = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(UserName));
                }
            }
        }

        private string _password;
        [DisplayName("密码")]
        public string Password
        {
            get => _password;
            set
            {
                if (value != _password)
                {
                    _password = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        private string _certPath;
        [DisplayName("证书路径")]
        public string CertPath
        {
            get => _certPath;
            set
            {
                if (value != _certPath)
                {
                    _certPath = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(CertPath));
                }
            }
        }

        public override void LoadModel()
        {
            // Throws InvalidCastException if the device's protocol config is not an OpcUAConfig.
            _opcUaConfig = (OpcUAConfig)Device.ProtocolConfig;
            if (Uri.TryCreate(_opcUaConfig.UAUrl, UriKind.Absolute, out Uri url))
            {
                ServerHost = url.Host;
                Port = url.Port > 0 ? url.Port : 0;
                // Escapes are decoded, so %20 becomes a space; a URL with only a host has path /
                // and loads an empty name.
                UAServerName = Uri.UnescapeDataString(url.AbsolutePath.TrimStart('/'));
            }
            UpdateType = _opcUaConfig.UpdateType;
            SelectedIndexLoginMode = (int)_opcUaConfig.LoginMode;
            UserName = _opcUaConfig.UserName;
            Password = _opcUaConfig.Password;
            CertPath = _opcUaConfig.CertPath;
            // The assignments above set IsModify through the setters, so it is cleared once
            // loading is done.
            IsModify = false;
        }

        public override void SaveModel()
        {
            _opcUaConfig.UAUrl = "opc.tcp://" + ServerHost + ":" + Port + (string.IsNullOrEmpty(UAServerName) ? string.Empty : "/" + UAServerName.TrimStart('/'));
            _opcUaConfig.UpdateType = UpdateType;
            // The index is cast straight to LoginMode, so the picker's item order must match the
            // enum's values.
            _opcUaConfig.LoginMode = (LoginMode)SelectedIndexLoginMode;
            _opcUaConfig.UserName = UserName;
            _opcUaConfig.Password = Password;
            _opcUaConfig.CertPath = CertPath;
            // Clearing the flag marks the view model as saved.
            IsModify = false;
        }
    }
}
