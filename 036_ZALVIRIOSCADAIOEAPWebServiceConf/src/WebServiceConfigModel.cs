/*
 * Edits a device's web service protocol settings through two bindable properties that mirror its
 * WebServiceConfig object. LoadModel must run before SaveModel: it binds that object, creating one
 * if the device has none, and copies Url and ContentType out of it. SaveModel copies them back.
 * Both then clear IsModify.
 */
using System.Windows;
using System.ComponentModel;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IO.EAP.WebService;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.IOConfig;

namespace ZALVIRIO.SCADA.IO.EAP.WebServiceConfig {
    public class WebServiceConfigModel : IOConfigBaseViewModel {

        private WebService.WebServiceConfig _webServiceConfig;

        public WebServiceConfigModel(BaseDevice device) : base(device) { }

        private string _Url;
        /// <summary>
        /// 请求地址
        /// </summary>
        [DisplayName("请求地址")]
        public string Url {
            get { return _Url; }
            set {
                // Notification is raised only on an actual change, so assigning the current value
                // again does not notify bindings.
                if (value != _Url) {
                    _Url = value;
                    this.OnPropertyChanged("Url");
                }
            }
        }

        private string _ContentType;
        /// <summary>
        /// 内容格式
        /// </summary>
        [DisplayName("内容格式")]
        [Limitative]
        public string ContentType {
            get { return _ContentType; }
            set {
                if (value != _ContentType) {
                    _ContentType = value;
                    this.OnPropertyChanged("ContentType");
                }
            }
        }


        public override void LoadModel() {

            // A device without a protocol config gets a new WebServiceConfig attached, so later
            // saves land on the device's own object.
            if (Device.ProtocolConfig == null) {
                Device.ProtocolConfig = new WebService.WebServiceConfig();
                _webServiceConfig = (WebService.WebServiceConfig)Device.ProtocolConfig;
                Url = _webServiceConfig.Url;
                ContentType= _webServiceConfig.ContentType;
            }
            else {
                _webServiceConfig = (WebService.WebServiceConfig)Device.ProtocolConfig;

                Url = _webServiceConfig.Url;
                ContentType = _webServiceConfig.ContentType;
            }
            this.IsModify = false;
        }

        /// <summary>
        /// Relies on LoadModel having set _webServiceConfig; if SaveModel is called first, the
        /// field is null and the assignment throws a NullReferenceException.
        /// </summary>
        public override void SaveModel() {
            _webServiceConfig.Url = Url;
            _webServiceConfig.ContentType = ContentType;
            this.IsModify = false;
        }
    }
}
