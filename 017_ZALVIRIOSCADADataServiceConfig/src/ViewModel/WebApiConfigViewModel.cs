/*
 * Edits a WebApiConfig's port, IP address, data format, enable flag and description, loading them
 * in the constructor and writing them back in SaveModel. Every accepted change sets IsModify on
 * the shared DataLinkViewModel rather than on this view model. Port changes are limited to one
 * range plus the default port 7666, and IP changes must pass IsIPAddressAttribute.
 */
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using System;
using ZALVIRIO.SCADA.DataService.WebAPI;
using ZALVIRIO.SCADA.UICore.Workbench;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class WebApiConfigViewModel : BaseViewModel
    {
        protected override bool IsModelMap { get; set; } = true;

        private readonly WebApiConfig _config;
        private readonly DataLinkViewModel _dataLinkViewModel; //处理配置是否修改

        [DisplayName("端口号")]
        [AutoViewProperty("端口", LanguageSourceKey = "Port")]
        public string Port
        {
            get => _port;
            set
            {
                // Only 7666 or 7777 to 7888 inclusive are accepted: "7800" and "7666" are stored,
                // "8000" is silently ignored. Convert.ToInt64 returns 0 for null, so null is
                // ignored too, while non-numeric text throws FormatException.
                if ((value != _port && Convert.ToInt64(value) >= 7777 && Convert.ToInt64(value) <= 7888) || (value != _port && Convert.ToInt64(value) == 7666))
                {
                    _port = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged(nameof(Port));
                }
            }
        }

        [DisplayName("IP地址")]
        [AutoViewProperty("IP地址", LanguageSourceKey = "IPAddress")]
        [IsIPAddress]
        [Required]
        public string Ip
        {
            get => _ip;
            set
            {
                if (value != _ip)
                {
                    // An invalid address shows a message and keeps the previous value; at load
                    // time that leaves Ip null.
                    if (!this._isIPAddressAttribute.IsValid(value))
                    {
                        ScadaWorkbenchManager.ShowMessage("IP地址非法", "提示");
                        return;
                    }
                    _ip = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged(nameof(Ip));
                }
            }
        }


        [DisplayName("数据格式")]
        [AutoViewProperty("数据格式", LanguageSourceKey = "DataFormat")]
        public DataFormatter Formatter
        {
            get => _formatter;
            set
            {
                if (value != _formatter)
                {
                    _formatter = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged(nameof(Formatter));
                }
            }
        }

        [DisplayName("是否启用")]
        [AutoViewProperty("是否启用", LanguageSourceKey = "WhethertoEnable")]
        public bool Enable
        {
            get => _enable;
            set
            {
                if (value != _enable)
                {
                    _enable = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged(nameof(Enable));
                }
            }
        }

        [DisplayName("描述")]
        [AutoViewProperty("描述", LanguageSourceKey = "Description")]
        public string Description
        {
            get => _description;
            set
            {
                if (value != _description)
                {
                    _description = value;
                    _dataLinkViewModel.IsModify = true;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        private string _port;
        private string _ip;
        private DataFormatter _formatter;
        private IsIPAddressAttribute _isIPAddressAttribute;
        private bool _enable;
        private string _description;

        public WebApiConfigViewModel(WebApiConfig config, DataLinkViewModel dataLinkViewModel)
        {
            // The attribute and the link view model are set before LoadModel because the setters
            // it calls use both.
            this.Model = config;
            this.Name = "WebApiConfig";
            _isIPAddressAttribute = new IsIPAddressAttribute();
            _config = config;
            _dataLinkViewModel = dataLinkViewModel;

            LoadModel();
        }

        public override void LoadModel()
        {
            // A port of 0 is read as unset and replaced by 7666; the field is written directly, so
            // this skips the range check and does not flag a change.
            if (_config.Port == 0)
            {
                _port = 7666.ToString();
            }
            else
            {
                _port = _config.Port.ToString();
            }

            // These go through the setters, so any value that differs from the field defaults sets
            // IsModify on the link view model during load.
            this.Ip = _config.Ip;
            this.Enable = _config.Enable;
            this.Description = _config.Description;
            // The stored text must name a DataFormatter member; Enum.Parse throws on any other
            // text or on null.
            this.Formatter = (DataFormatter)Enum.Parse(typeof(DataFormatter), _config.Formatter);
        }


        public override void SaveModel()
        {
            // Port came either from an int or through the range check, so the conversion fits
            // Int32.
            _config.Port = Convert.ToInt32(Port);
            _config.Ip = Ip;
            _config.Formatter = Formatter.ToString();
            _config.Enable = Enable;
            _config.Description = Description;
        }
    }
}
