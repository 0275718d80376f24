/*
 * Edits the MES connection settings: server URL, user name, password and file-server config.
 * LoadModel copies them from the settings object into bindable properties, and SaveModel copies
 * them back. The settings are persisted only when the server saves. The URL, user name and
 * password setters mark the model modified; the file-server setter does not.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.ElectronToolKit;
using ZALVIRIO.SCADA.ElectronToolKit.Model;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ElectronToolKitView.ViewModel
{
    public class MesConfigViewModel : BaseViewModel
    {
        /// <summary>
        ///     MesConfig文件的内容
        /// </summary>
        private ElectornToolKitSetting _setting;

        private string _mesServerUrl;
        private string _UserName;
        private string _Password;
        private FileConfig _MesFileServer;
        /// <summary>
        /// Assigning a new settings object does not refresh the bound properties; LoadModel has to
        /// be called for that.
        /// </summary>
        public ElectornToolKitSetting Setting
        {
            get { return _setting; }
            set
            {
                _setting = value;
            }
        }

        public string MesServerUrl
        {
            get { return _mesServerUrl; }
            set
            {
                if (value != _mesServerUrl)
                {
                    _mesServerUrl = value;
                    OnPropertyChanged("MesServerUrl");
                    IsModify = true;
                }
            }
        }

        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (value != _UserName)
                {
                    _UserName = value;
                    OnPropertyChanged("UserName");
                    IsModify = true;
                }
            }
        }
        public string Password
        {
            get { return _Password; }
            set
            {
                if (value != _Password)
                {
                    _Password = value;
                    OnPropertyChanged("Password");
                    IsModify = true;
                }
            }
        }
        public FileConfig MesFileServer
        {
            get { return _MesFileServer; }
            set
            {
                if (value != _MesFileServer)
                {
                    _MesFileServer = value;
                    OnPropertyChanged("MesFileServer");
                }
            }
        }
        public MesConfigViewModel(ElectornToolKitSetting settings)
        {
            _setting = settings;
            Name = "MesConfigViewModel";
            LoadModel();
        }

        /// <summary>
        /// Mes连接配置，取自电子套件服务的设置
        /// </summary>
        public MesConfigViewModel(ElectronToolKitServer electronToolKitServer) : this(electronToolKitServer.Setting)
        {

        }

        protected XElement XML { get; set; }

        public override void LoadModel()
        {
            MesServerUrl = _setting.MesServerUrl;
            MesFileServer = _setting.MesFileServer;
            // Requires the settings to carry a file-server config; its path-type choices are reset
            // to these three on every load.
            MesFileServer.PathTypeCollection = new List<PathType>
            {
                PathType.FolderPath,
                PathType.FilePath,
                PathType.FileServerPath
            };
            Password = _setting.Password;
            UserName = _setting.UserName;            
            // Reset last, because the setters above raise IsModify on any change while loading.
            IsModify = false;
        }

        public override void SaveModel()
        {
            // Writes into the settings object given to the constructor, without checking the
            // values.
            _setting.MesServerUrl = MesServerUrl;
            _setting.MesFileServer = MesFileServer;
            _setting.Password = Password;
            _setting.UserName = UserName;
            
            IsModify = false;
        }
    }
}
