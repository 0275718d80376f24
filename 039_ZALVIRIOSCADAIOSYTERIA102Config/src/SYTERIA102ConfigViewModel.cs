/*
 * Edits the IP address and port of a device's SYTERIA102 protocol settings through two bindable
 * properties. LoadModel must run before SaveModel: it attaches the device's ProtocolConfig to a
 * private field and copies values out, and SaveModel writes edits back into that same object.
 */
using ZALVIRIO.SCADA.IO.SYTERIA102;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;

namespace ZALVIRIO.SCADA.IO.SYTERIA102Config
{
    public class SYTERIA102ConfigViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// Same object as Device.ProtocolConfig after LoadModel; SaveModel needs it set.
        /// </summary>
        SYTERIA102.SYTERIA102Config _dlt645ConfigModel;
        string _IpAddress;

        [AutoViewProperty("IP地址")]
        public string IpAddress
        {
            get => _IpAddress;
            set
            {
                // Assigning an equal value raises no change notification.
                if (value != _IpAddress)
                {
                    _IpAddress = value;
                    OnPropertyChanged("IpAddress");
                }
            }
        }

        int _Port;
        [AutoViewProperty("端口")]
        public int Port
        {
            get => _Port;
            set
            {
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }

        public SYTERIA102ConfigViewModel(BaseDevice device) : base(device)
        {

        }

        public override void LoadModel()
        {
            // A device without protocol settings gets default SYTERIA102Config settings here, so
            // SaveModel always has a model to write to.
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new SYTERIA102.SYTERIA102Config();
                _dlt645ConfigModel = (SYTERIA102.SYTERIA102Config)Device.ProtocolConfig;
            }
            else
                _dlt645ConfigModel = (SYTERIA102.SYTERIA102Config)Device.ProtocolConfig;

            IpAddress = _dlt645ConfigModel.IpAddress;
            Port = _dlt645ConfigModel.Port;

            // Cleared after the setters above, so freshly loaded values start as unedited.
            IsModify = false;
        }

        public override void SaveModel()
        {
            _dlt645ConfigModel.IpAddress = IpAddress;
            _dlt645ConfigModel.Port = Port;

            // The model now matches the view, so the edit flag is cleared.
            IsModify = false;
        }
    }
}
