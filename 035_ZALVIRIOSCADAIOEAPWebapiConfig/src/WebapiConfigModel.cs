/*
 * Bridges a device's WebApiConfig protocol settings and the editable Url, ContentType and
 * UpdateType properties. LoadModel copies the settings from Device.ProtocolConfig into the
 * properties, creating a new WebApiConfig when none exists. SaveModel writes the properties back.
 * Each setter raises a change notification only when the new value differs. LoadModel must run
 * before SaveModel, because SaveModel uses the _dvpConfigModel reference that LoadModel sets; both
 * methods end by clearing IsModify.
 */
using ZALVIRIO.SCADA.IOCore.Device;
using System.ComponentModel;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.IO.EAP.Webapi;

namespace ZALVIRIO.SCADA.IO.EAP.WebapiConfig
{
    public class WebapiConfigModel : IOConfigBaseViewModel
    {
        private WebApiConfig _dvpConfigModel;
        public WebapiConfigModel(BaseDevice device)
            : base(device)
        {
        }

        #region Property
        /// <summary>
        /// 请求地址
        /// </summary>
        [DisplayName("请求地址")]
        public string Url
        {
            get => _Url;
            set
            {
                if (value != _Url)
                {
                    _Url = value;
                    OnPropertyChanged("Url");
                }
            }
        }
        /// <summary>
        /// 内容格式
        /// </summary>
        [DisplayName("内容格式")]
        [Limitative]
        public string ContentType
        {
            get => _ContentType;
            set
            {
                if (value != _ContentType)
                {
                    _ContentType = value;
                    OnPropertyChanged("ContentType");
                }
            }
        }
        /// <summary>
        /// 请求模式
        /// </summary>
        [DisplayName("请求模式")]
        public ZALVIRIO.SCADA.IOCore.Device.UpdateType UpdateType
        {
            get => _UpdateType;
            set
            {
                if (value != _UpdateType)
                {
                    _UpdateType = value;
                    OnPropertyChanged("UpdateType");
                }
            }
        }

        private string _Url;
        private string _ContentType;
        private ZALVIRIO.SCADA.IOCore.Device.UpdateType _UpdateType;

        #endregion

        #region IOConfig
        public override void LoadModel()
        {

            if (Device.ProtocolConfig == null)
            {
                // A device with no protocol settings gets a fresh WebApiConfig. UpdateType is not
                // read from it in this branch, so the property keeps its prior value.
                Device.ProtocolConfig = new WebApiConfig();
                _dvpConfigModel = (WebApiConfig)Device.ProtocolConfig;
                Url = _dvpConfigModel.Url;
                ContentType = _dvpConfigModel.ContentType;
            }
            else
            {
                // Throws InvalidCastException if the existing ProtocolConfig is not a
                // WebApiConfig.
                _dvpConfigModel = (WebApiConfig)Device.ProtocolConfig;
                Url = _dvpConfigModel.Url;
                ContentType = _dvpConfigModel.ContentType;
                UpdateType = _dvpConfigModel.UpdateType;
            }

            IsModify = false;
        }

        public override void SaveModel()
        {
            // Writes go to the object cached by LoadModel, not to a fresh read of
            // Device.ProtocolConfig.
            _dvpConfigModel.Url = Url;
            _dvpConfigModel.ContentType = ContentType;
            _dvpConfigModel.UpdateType = UpdateType;
            // Cleared so the just-saved values count as unmodified.
            IsModify = false;
        }
        #endregion

    }
}
