/*
 * Binds a device's MQTT protocol settings to editable properties for the configuration UI.
 * LoadModel casts the device's ProtocolConfig to MqttConfig, keeps that reference and copies its
 * fields into the properties. SaveModel writes the properties back into the same object, so
 * LoadModel must run first. Each setter ignores an unchanged value; otherwise it stores the value,
 * sets IsModify and raises a change notification.
 */
namespace ZALVIRIO.SCADA.IO.MqttConfig
{
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    using ZALVIRIO.SCADA.IO.Mqtt;
    using ZALVIRIO.SCADA.IOConfig;
    using ZALVIRIO.SCADA.IOCore.Device;
    using ZALVIRIO.SCADA.UICommon;
    using ZALVIRIO.SCADA.UICommon.AutoUI;
    using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;

    /// <summary>
    /// 实现MQTT配置模型，对MQTT的配置信息进行双向绑定
    /// </summary>
    public class MqttViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// Mqtt配置
        /// </summary>
        private MqttConfig MqttConfig { get; set; }

        /// <summary>
        /// 判断IP地址的规则
        /// </summary>
        private IsIPAddressAttribute _isIPAddressAttribute;

        /// <summary>
        /// MqttViewModel构造
        /// </summary>
        /// <param name="device">传入的通用设备参数</param>
        public MqttViewModel(BaseDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// Backs UserName, which is loaded from and saved to MqttConfig.ServerName rather than a
        /// field with a matching name.
        /// </summary>
        private string _ServerName;
        [DisplayName("用户名")]
        public string UserName
        {
            get => _ServerName;
            set
            {
                if (value != _ServerName)
                {
                    this._ServerName = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(UserName));
                }
            }
        }

        private string _PassWrod;
        [DisplayName("密码")]
        public string PassWrod
        {
            get => _PassWrod;
            set
            {
                if (value != _PassWrod)
                {
                    this._PassWrod = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(PassWrod));
                }
            }
        }

        private string _ServerHost;
        [DisplayName("服务器")]
        [IsIPAddress]
        [Required]
        public string ServerHost
        {
            get => _ServerHost;
            set
            {
                if (value != _ServerHost)
                {
                    // A host that fails the IP-address rule is dropped silently: the old value
                    // stays, IsModify is not set and no notification is raised. The rule object is
                    // created in LoadModel, so this setter depends on LoadModel having run.
                    if (!_isIPAddressAttribute.IsValid(value))
                    {
                        return;
                    }

                    this._ServerHost = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(ServerHost));
                }
            }
        }

        private int _port;
        [DisplayName("端口")]
        [AutoViewProperty("端口", LanguageSourceKey = "Port")]
        [Required]
        public int Port
        {
            get => _port;
            set
            {
                // No range check is applied, so any int, including zero or a negative number, is
                // accepted.
                if (value != _port)
                {
                    this._port = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(Port));
                }
            }
        }

        private string _ClientID;
        public string ClientID
        {
            get => _ClientID;
            set
            {
                if (value != _ClientID)
                {
                    this._ClientID = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(ClientID));
                }
            }
        }

        /// <summary>
        /// 加载模型
        /// </summary>
        public override void LoadModel()
        {
            // This is created before the assignments below because the ServerHost setter calls it.
            this._isIPAddressAttribute = new IsIPAddressAttribute();
            //读取协议配置信息
            this.MqttConfig = (MqttConfig)this.Device.ProtocolConfig;
            // These assignments go through the setters, so any loaded value that differs from the
            // current field also sets IsModify and raises a notification.
            this.ClientID = this.MqttConfig.ClientID;
            this.UserName = this.MqttConfig.ServerName;
            // If the stored host fails validation, ServerHost keeps its previous value, which is
            // null on a first load, and SaveModel later writes that value back.
            this.ServerHost = this.MqttConfig.ServerHost;
            this.PassWrod = this.MqttConfig.Password;
            this.Port = this.MqttConfig.Port;
        }

        /// <summary>
        /// 保存模型
        /// </summary>
        public override void SaveModel()
        {
            // This overwrites the MqttConfig instance taken from the device in LoadModel, so the
            // changes reach Device.ProtocolConfig directly.
            this.MqttConfig.ClientID = this.ClientID;
            this.MqttConfig.ServerName = this.UserName;
            this.MqttConfig.ServerHost = this.ServerHost;
            this.MqttConfig.Password = this.PassWrod;
            this.MqttConfig.Port = this.Port;
        }
    }
}
