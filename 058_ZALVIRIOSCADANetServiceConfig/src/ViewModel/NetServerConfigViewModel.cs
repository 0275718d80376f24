/*
 * Edit-time view of a NetServiceConfig for the service dialog. The constructor copies IP, Port,
 * ProjectName and Services out of the config, and the bound setters filter out bad IP and Port
 * input. Save writes IP, Port and Services back into the same config object and returns it.
 * NetServiceItemViewModel creates one per dialog and calls Save only after the dialog is
 * confirmed.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.NetService;
using ZALVIRIO.SCADA.NetService.NetServiceModules;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;

namespace ZALVIRIO.SCADA.NetServiceConfig.ViewModel
{
    public class NetServerConfigViewModel : BaseViewModel
    {
        internal string ServiceName { get; set; }

        /// <summary>
        /// Created in the constructor before IP is first assigned, since the IP setter calls
        /// IsValid on it and would otherwise throw.
        /// </summary>
        private IsIPAddressAttribute _isIPAddressAttribute;

        #region ConfigViewModel 发布服务 绑定部分
        /// <summary>
        /// IP
        /// </summary>
        public string IP
        {
            get
            {
                return this._ip;
            }
            set
            {
                // An invalid address is dropped and the previous value kept, but PropertyChanged
                // is still raised so a bound text box is refreshed back to the stored value.
                if (this._isIPAddressAttribute.IsValid(value))
                {
                    this._ip = value;
                }
                this.OnPropertyChanged("IP");
            }
        }

        /// <summary>
        /// Port
        /// </summary>
        public int Port
        {
            get
            {
                return this._port;
            }
            set
            {
                // Zero and negative ports are ignored, e.g. entering -1 leaves the previous port
                // in place; no upper bound is checked.
                if (value > 0)
                {
                    this._port = value;
                }

                this.OnPropertyChanged("Port");
            }
        }
        #endregion

        #region services

        /// <summary>
        /// 服务模块
        /// </summary>
        public Dictionary<ServiceModuleType, List<ModuleGroupInfo>> Services { get; set; }
        #endregion commit

        public string ProjectName
        {
            get { return this._projectName; }
            set
            {
                this._projectName = value;
                this.IsModify = true;
                this.OnPropertyChanged("ProjectName");
            }
        }

        private NetService.NetServiceConfig _config;
        private string _ip;
        private int _port;
        private string _projectName;


        /// <summary>
        /// 通讯口配置视图模型
        /// </summary>
        public NetServerConfigViewModel(NetService.NetServiceConfig config, string serviceName)
        {
            this.Model = config;
            this.ServiceName = serviceName;
            this._isIPAddressAttribute = new IsIPAddressAttribute();
            this._config = config;
            this.IP = config.IP;
            this.Port = config.Port;
            this.ProjectName = config.ProjectName;
            // The dictionary is shared by reference, so changes to its lists reach the config even
            // before Save is called.
            this.Services = config.Services;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <returns></returns>
        internal NetService.NetServiceConfig Save()
        {
            this._config.IP = this.IP;
            this._config.Port = this.Port;
            this._config.Services = this.Services;
            return this._config;
        }

        public override void LoadModel()
        {

        }

        public override void SaveModel()
        {

        }

    }
}
