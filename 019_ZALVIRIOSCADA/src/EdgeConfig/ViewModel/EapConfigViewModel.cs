/*
 * Exposes an EAP configuration object as bindable properties for an edit form. The constructor
 * keeps the config as both _config and Model and then runs LoadModel, which copies five values
 * into the properties and fills Source with the names of project objects that are MES URL
 * resources. SaveModel writes back only Mesurl, Agvurl and Enabled.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.EAP;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace ZALVIRIO.SCADA.EdgeConfig.ViewModel
{
    public class EapConfigViewModel : BaseViewModel
    {
        private EAP.EapConfig _config;
        public Dictionary<string, string> Source { get; set; } = new Dictionary<string, string>();

        public EapConfigViewModel(EAP.EapConfig config)
        {
            _config = config;
            Model = config;
            LoadModel();
        }

        public override void LoadModel()
        {
            try
            {
                Mesurl = _config.SourceName;
                Agvurl = _config.AgvSourceName;
                DBUrl = _config.DBUrl;
                DBName = _config.DbName;
                Enabled = _config.Enabled;
                // This runs after the property copies, so a failed project lookup goes to the same
                // handler but leaves the loaded values in place.
                SorceInit();
            }
            catch (Exception EX)
            {
                ZALVIRIO.SCADA.Common.Log.Logger.Warn("EdgeConfigViewModel Error:" + EX.Message);
            }
        }

        private void SorceInit()
        {
            var sorce = ServerHostManager.GetServerHost().Project.Objects;
            foreach (var item in sorce.Keys)
            {
                if (sorce[item] is Resource.MesResource.MesUrlResource)
                {
                    // Key and value are both the object name, so objects {"Mes1": MesUrlResource,
                    // "Plc1": other} give Source {"Mes1": "Mes1"}. Existing keys are overwritten,
                    // and a later LoadModel never removes entries.
                    Source[item] = item;
                }
            }
        }

        public override void SaveModel()
        {
            // This writes into the same instance that was passed to the constructor, so whoever
            // holds that config sees the changes without a copy step.
            EAP.EapConfig config = Model as EAP.EapConfig;
            config.SourceName = this.Mesurl;
            config.AgvSourceName = this.Agvurl;
            config.Enabled = this.Enabled;
        }

        private bool _Enabled;

        [DisplayName("是否启用")]
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                // Setters raise PropertyChanged only on a real change, so assigning an unchanged
                // value in LoadModel sends no notification. The other properties follow the same
                // pattern.
                if (value != _Enabled)
                {
                    _Enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        private string _mesurl;

        [DisplayName("MES资源")]
        [Limitative(CanEdit = false)]
        public string Mesurl
        {
            get { return _mesurl; }
            set
            {
                if (value != _mesurl)
                {
                    _mesurl = value;
                    OnPropertyChanged("Mesurl");
                }
            }
        }

        private string _agvurl;

        [DisplayName("AGV资源")]
        [Limitative(CanEdit = false)]
        public string Agvurl
        {
            get { return _agvurl; }
            set
            {
                if (value != _agvurl)
                {
                    _agvurl = value;
                    OnPropertyChanged("Agvurl");
                }
            }
        }

        private string _dburl;

        [DisplayName("数据库位置")]
        [ReadOnly(true)]
        public string DBUrl
        {
            get { return _dburl; }
            set
            {
                if (value != _dburl)
                {
                    _dburl = value;
                    OnPropertyChanged("DBUrl");
                }
            }
        }

        private string _dbName;

        [DisplayName("数据库名称")]
        [ReadOnly(true)]
        public string DBName
        {
            get { return _dbName; }
            set
            {
                if (value != _dbName)
                {
                    _dbName = value;
                    OnPropertyChanged("DBName");
                }
            }
        }
    }
}
