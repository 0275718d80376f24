/*
 * Edits the ContentType and StringFormat of a device's socket protocol configuration. LoadModel
 * copies both values from Device.ProtocolConfig, first creating a new SocketConfig if none is set.
 * SaveModel copies them back and clears IsModify. LoadModel must run before SaveModel, because
 * only LoadModel sets the cached configuration object.
 */
namespace ZALVIRIO.SCADA.IO.EAP.SOCKETConfig
{
    using System.ComponentModel;

    using ZALVIRIO.SCADA.IO.EAP.SOCKET;
    using ZALVIRIO.SCADA.IOConfig;
    using ZALVIRIO.SCADA.IOCore.Device;
    using ZALVIRIO.SCADA.UICommon;
    using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;

    public class SocketConfigViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// Holds the configuration object read from Device.ProtocolConfig. It stays null until
        /// LoadModel runs.
        /// </summary>
        SocketConfig _dvpConfigModel;
        private string _ContentType;

        public SocketConfigViewModel(BaseDevice device) : base(device)
        {
        }

        [DisplayName("内容格式")]
        [LimitativeAttribute]
        public string ContentType
        {
            get
            {
                return _ContentType;
            }
            set
            {
                // Raises a change notification only when the value actually differs.
                if (value != _ContentType)
                {
                    _ContentType = value;
                    OnPropertyChanged("ContentType");
                }
            }
        }


        private StringFormat _StringFormat;
        [DisplayName("编码格式")]
        public StringFormat StringFormat
        {
            get
            {
                return _StringFormat;
            }
            set
            {
                if (value != _StringFormat)
                {
                    _StringFormat = value;
                    OnPropertyChanged("StringFormat");
                }
            }
        }

        public override void LoadModel()
        {
            // For a new device, stores a default SocketConfig so that its defaults fill the
            // fields.
            if (this.Device.ProtocolConfig == null)
            {
                this.Device.ProtocolConfig = new SocketConfig();
                _dvpConfigModel = (SocketConfig)this.Device.ProtocolConfig;
                this.ContentType = _dvpConfigModel.ContentType;
                this.StringFormat = _dvpConfigModel.StringFormat;
            }
            else
            {
                // The cast throws if ProtocolConfig holds some other type.
                _dvpConfigModel = (SocketConfig)this.Device.ProtocolConfig;
                this.ContentType = _dvpConfigModel.ContentType;
                this.StringFormat = _dvpConfigModel.StringFormat;
            }

            // Reset last, so the values just loaded count as unmodified.
            IsModify = false;
        }

        public override void SaveModel()
        {
            _dvpConfigModel.ContentType = this.ContentType;
            _dvpConfigModel.StringFormat = this.StringFormat;
            IsModify = false;
        }
    }

}
