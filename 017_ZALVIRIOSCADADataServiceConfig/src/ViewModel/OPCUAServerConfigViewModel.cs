/*
 * Edits an OPC UA server link: its port, user name and password, plus the enable, cache,
 * description and reconnect values shared by topic link configs. LoadModel copies these from the
 * OPCUAServerLinkConfig through the validating setters, and SaveModel writes them back. A config
 * value that a setter rejects therefore leaves the field's prior value, and that value is what
 * gets saved. Changes set this view model's IsModify, and GetDataCollection supplies the
 * address-item grid for each group.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.OPCUAServer;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class OPCUAServerConfigViewModel : TopicConfigViewModel
    {
        /// <summary>
        /// User name and password start with defaults. An empty value from the config leaves the
        /// default in place, and SaveModel then writes the default into the config.
        /// </summary>
        private string _UserName = "SysAdmin";
        private string _Password = "Admin";
        /// <summary>
        /// _port starts at 0, outside the allowed range. If a config port such as 8000 is rejected
        /// on a fresh view model, the field stays 0 and SaveModel writes 0.
        /// </summary>
        private int _port;

        public OPCUAServerLinkConfig _config { get; set; }

        private readonly DataLinkViewModel _dataLinkViewModel;
        
        [DisplayName("端口(7777-7888)")]
        [Required]
        [Range(7777, 7888)]
        public int Port
        {
            get { return _port; }
            set
            {
                // Convert.ToInt32 on an int returns it unchanged. The check accepts 7777 through
                // 7888 inclusive, so 7888 is kept and 7889 is ignored with no change notice.
                if (value != _port&& Convert.ToInt32(value) >= 7777 && Convert.ToInt32(value) <= 7888)
                {
                    _port = value;
                    OnPropertyChanged("Port");
                    IsModify = true;
                }
            }
        }
        [DisplayName("用户名")]
        [Required]
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                if (value != _UserName)
                {
                    // Null or empty text is ignored with no notice, so the name cannot be cleared
                    // from the editor; the same holds for Password.
                    if (string.IsNullOrEmpty(value)) return;
                    _UserName = value;
                    OnPropertyChanged("UserName");
                    IsModify = true;
                }
            }
        }
        [DisplayName("密码")]
        [Required]
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                if (value != _Password)
                {
                    if (string.IsNullOrEmpty(value)) return;
                    _Password = value;
                    OnPropertyChanged("Password");
                    IsModify = true;
                }
            }
        }

        public OPCUAServerConfigViewModel(OPCUAServerLinkConfig config, DataLinkViewModel dataLinkViewModel)
        {
            // These fields are set before LoadModel because it reads _config.
            _config = config;
            Model = config;
            _dataLinkViewModel = dataLinkViewModel;
            LoadModel();
        }

        public override BaseViewModel GetDataCollection(TopicTreeNodeViewModel parent, BaseDataServiceGroup dataServiceGroup)
        {
            return new OPCUAServerAddrItemsViewModel(parent, dataServiceGroup);
        }

        public override void LoadModel()
        {
            IsEnable = _config.Enable;
            CacheConfig = _config.CacheConfig;
            Description = _config.Description;
            Port = _config.Port;
            UserName = _config.UserName;
            Password = _config.Password;
            // ReconnectInterval is inherited, so the base class's setter rules apply to the loaded
            // value.
            ReconnectInterval = _config.ReconnectInterval;
        }

        public override void SaveModel()
        {
            _config.Enable = IsEnable; 
            _config.CacheConfig = CacheConfig;
            _config.Description = Description;
            _config.Port = Port;
            _config.UserName = UserName;
            _config.Password = Password;
            _config.ReconnectInterval = ReconnectInterval;
        }
    }
}
