/*
 * Edits the IP address and port of a SYTERIA104 configuration attached to a device. LoadModel
 * creates that configuration when the device has none, keeps a reference to it and copies its
 * values into the bindable properties. SaveModel writes them back into the same object, so
 * LoadModel must run first. Both methods clear IsModify.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.IO.SYTERIA104;

namespace ZALVIRIO.SCADA.IO.SYTERIA104Config
{
    public class SYTERIA104ConfigViewModel : IOConfigBaseViewModel
    {

        // 数据模型
        private SYTERIA104.SYTERIA104Config _dlt645ConfigModel;
        
        public SYTERIA104ConfigViewModel(BaseDevice device): base(device)
        {

        }

        /// <summary>
        /// 载入数据
        /// </summary>
        public override void LoadModel()
        {
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new SYTERIA104.SYTERIA104Config();
                _dlt645ConfigModel = (SYTERIA104.SYTERIA104Config)Device.ProtocolConfig;
            }
            else
            {
                // The cast throws InvalidCastException if the device holds a configuration of
                // another type.
                _dlt645ConfigModel = (SYTERIA104.SYTERIA104Config)Device.ProtocolConfig;
            }

            IpAddress = _dlt645ConfigModel.IpAddress;
            Port = _dlt645ConfigModel.Port;

            IsModify = false;
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        public override void SaveModel()
        {
            _dlt645ConfigModel.IpAddress = this.IpAddress;
            _dlt645ConfigModel.Port = this.Port;

            IsModify = false;
        }

        private string _IpAddress;
        [AutoViewProperty("IP地址")]
        public string IpAddress
        {
            get { return _IpAddress; }
            set
            {
                // Notifies only on a real change, so assigning the same address again raises no
                // PropertyChanged.
                if (value != _IpAddress)
                {
                    _IpAddress = value;
                    OnPropertyChanged("IpAddress");
                }
            }
        }

        private int _Port;
        [AutoViewProperty("端口")]
        public int Port
        {
            get
            {
                return _Port;
            }
            set
            {
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }
    }
}
