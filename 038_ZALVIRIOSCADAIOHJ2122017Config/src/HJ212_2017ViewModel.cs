/*
 * Edits a device's HJ212 2017 protocol settings: the constructor attaches or reuses the device's
 * HJ212_2017Config and calls LoadModel, which copies IP, device number, port and MN into this
 * model. Each setter sets IsModify and raises a change notification only when the value actually
 * changes. SaveModel writes the four values back to the same config object.
 */
using System.ComponentModel;

using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.IO.HJ212_2017;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.IOConfig;


namespace ZALVIRIO.SCADA.IO.HJ212_2017Config
{
    /// <summary>
    /// HJ212属性窗口视图Model
    /// </summary>
    public class  HJ212_2017ViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// IP验证属性
        /// </summary>
        private IsIPAddressAttribute _isIPAddressAttribute;
        /// <summary>
        /// 配置信息
        /// </summary>
        private ZALVIRIO.SCADA.IO.HJ212_2017.HJ212_2017Config ModbusConfig { get; set; }
 
        public HJ212_2017ViewModel(ZALVIRIO.SCADA.IOCore.Device.BaseDevice device)
            : base(device)
        {
            // A device with no protocol config gets a default one, so LoadModel and SaveModel
            // always have an object to read and write.
            if (device.ProtocolConfig == null)
            {
                device.ProtocolConfig = new ZALVIRIO.SCADA.IO.HJ212_2017.HJ212_2017Config();
            }
            // An existing config of any other type fails this cast with an InvalidCastException.
            this.ModbusConfig = (ZALVIRIO.SCADA.IO.HJ212_2017.HJ212_2017Config)device.ProtocolConfig;
            this.LoadModel();
        }
 
        /// <summary>
        /// TCP服务器IP地址
        /// </summary>
        [DisplayName("IP地址")]
        [IsIPAddressAttribute()]
        [Required]
        public string IP
        {
            get { return _ip; }
            set
            {
                if (value != _ip)
                {
                    // A value the IP validator rejects is dropped silently: the field, IsModify
                    // and listeners all stay unchanged, so the previous address is kept.
                    if (!_isIPAddressAttribute.IsValid(value))
                        return;
                    _ip = value;
                    IsModify = true;
                    OnPropertyChanged("IP");
                }
            }
        }

        private string _ip;

        /// <summary>
        /// 端口
        /// </summary>
        [DisplayName("端口"), AutoViewProperty("端口", LanguageSourceKey = "Port")]
        [Required]
        public int Port
        {
            get { return _port; }
            set
            {
                // Assigning the current value does nothing, so IsModify reflects real edits only.
                if (value != _port)
                {
                    _port = value;
                    IsModify = true;
                    OnPropertyChanged("Port");
                }
            }
        }

        /// <summary>
        /// 设备号
        /// </summary>
        [DisplayName("设备号")]
        [Required]
        public byte DeviceNo
        {
            get { return _deviceNo; }
            set
            {
                if (value != _deviceNo)
                {
                    _deviceNo = value;
                    IsModify = true;
                    OnPropertyChanged("DeviceNo");
                }
            }
        }


        [DisplayName("设备唯一标识")]
        public string MN
        {
            get { return _MN; }
            set
            {
                if (value != _MN)
                {
                    _MN = value;
                    IsModify = true;
                    OnPropertyChanged("MN");
                }
            }
        }

        private int _port;

        private byte _deviceNo;

        private string _MN;

        /// <summary>
        /// 加载配置信息
        /// </summary>
        public override void LoadModel()
        {
            if (ModbusConfig == null)
                return;
            // The validator must exist before the IP assignment below, because the IP setter calls
            // it.
            _isIPAddressAttribute = new IsIPAddressAttribute();
            // Loading goes through the setters, so IsModify turns true whenever a stored value
            // differs from the field default, for example a stored Port of 8080 against the
            // initial 0.
            this.IP = ModbusConfig.IP;
            this.DeviceNo = ModbusConfig.DeviceNo;
            this.Port = ModbusConfig.Port;
            this.MN = ModbusConfig.MN;
        }

        /// <summary>
        /// 保存配置信息
        /// </summary>
        public override void SaveModel()
        {
            // The IP written here is the last one the validator accepted, not necessarily the last
            // one typed.
            ModbusConfig.IP = this.IP;
            ModbusConfig.DeviceNo = this.DeviceNo;
            ModbusConfig.Port = this.Port;
            ModbusConfig.MN = this.MN;
        }
    }
}
