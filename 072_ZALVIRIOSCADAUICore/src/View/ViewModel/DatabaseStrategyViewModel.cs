/*
 * Edits a DatabaseStrategies object: the expiration time, the warning and ceiling percentages for
 * history or disk space usage, the DataStorageMode choice, the retention policy name and the
 * AutoEnabled switch. LoadModel copies the model into properties and then builds Rpname_Dic, the
 * choice list for RpName, which DatabaseStrategyView binds. SaveModel writes the properties back
 * into the same model object. Clone gives a detached copy, and SaveParentViewModel writes that
 * copy's edits back into the view model it came from.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.DiskSpaceLimit;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Security.AccessControl;
using System.Security.RightsManagement;

namespace ZALVIRIO.SCADA.UICore.View.ViewModel
{
    public class DatabaseStrategyViewModel : BaseViewModel
    {
        /// <summary>
        /// 父视图
        /// </summary>
        public DatabaseStrategyViewModel ParentViewModel { get; set; }

        /// <summary>
        /// autogen key
        /// </summary>

        private readonly string _autogen = "autogen";
        private int _expirationTime;
        /// <summary>
        /// 设置过期时间
        /// </summary>
        [DisplayName("过期时间(天)")]
        [AutoViewProperty("过期时间(天)", LanguageSourceKey = "ExpirationTime")]
        public int ExpirationTime
        {
            get { return _expirationTime; }
            set
            {
                if (_expirationTime != value)
                {
                    _expirationTime = value;
                    OnPropertyChanged("ExpirationTime");
                }
            }
        }
        private int _warnPercent;
        [DisplayName("当历史记录或磁盘空间占用率达到")]
        [AutoViewProperty("当历史记录或磁盘空间占用率达到", LanguageSourceKey = "WhenTheHistoryOrDiskSpaceUsageReaches")]
        [Range(0,100)]
        public int WarnPercent
        {
            get { return _warnPercent; }
            set
            {
                if (_warnPercent != value)
                {
                    _warnPercent = value;
                    // Values above 100 are cut to 100, so setting 150 stores 100. Values below 0
                    // are kept, because the Range attribute does not stop them here. The change
                    // test runs on the raw value, so setting 150 while 100 is stored still raises
                    // a notification.
                    if (_warnPercent > 100)
                    {
                        _warnPercent = 100;
                    }
                    OnPropertyChanged("WarnPercent");
                }
            }
        }
        private int _ceilingPercent;
        [DisplayName("当历史记录或磁盘空间占用率达到磁盘上限")]
        [AutoViewProperty("当历史记录或磁盘空间占用率达到磁盘上限", LanguageSourceKey = "Whenthehistoryordiskspaceusagereachesthedisklimit")]
        [Range(0, 100)]
        public int CeilingPercent
        {
            get { return _ceilingPercent; }
            set
            {
                if (_ceilingPercent != value)
                {
                    _ceilingPercent = value;
                    // This uses the same upper clamp as WarnPercent: 250 becomes 100, and negative
                    // values pass through.
                    if (_ceilingPercent > 100)
                    {
                        _ceilingPercent = 100;
                    }
                    OnPropertyChanged("CeilingPercent");
                }
            }
        }

        /// <summary>
        /// Pairs each DataStorageMode with its display text. The parameterless constructor fills it
        /// with two entries.
        /// </summary>
        public System.Collections.Generic.KeyValuePair<ZALVIRIO.SCADA.Database.DiskSpaceLimit.DataStorageMode, string>[] DataStorageModeSource { get; set; }

        private DataStorageMode _dataStoreageMode;
        [DisplayName("执行策略")]
        [AutoViewProperty("执行策略", LanguageSourceKey = "ExecutionPolicy")]
        public DataStorageMode DataStorageMode
        {
            get { return _dataStoreageMode; }
            set
            {
                if (_dataStoreageMode != value)
                {
                    _dataStoreageMode = value;
                    OnPropertyChanged("DataStorageMode");
                }
            }
        }

        private string _moudleName;

        private string _rpName;

        [DisplayName("保留策略名")]
        [AutoViewProperty("保留策略名", LanguageSourceKey = "ReservePolicyName")]
        [Limitative(CanEdit = false)]
        public string RpName
        {
            get { return _rpName; }
            set
            {
                if (_rpName != value)
                {
                    _rpName = value;
                    OnPropertyChanged("RpName");
                }
            }
        }

        private bool _autoEnabled;
        [DisplayName("启用自定义策略")]
        public bool AutoEnabled
        {
            get { return _autoEnabled; }
            set
            {
                if (_autoEnabled != value)
                {
                    _autoEnabled = value;
                    OnPropertyChanged("AutoEnabled");
                }
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so DataStorageModeSource exists before
        /// LoadModel runs. moudleName becomes an RpName choice and the default RpName.
        /// </summary>
        public DatabaseStrategyViewModel(DatabaseStrategies databaseStrategies, string moudleName=null):this()
        {
            Model = databaseStrategies;
            _moudleName = moudleName;
            LoadModel();
        }

        public DatabaseStrategyViewModel()
        {
            DataStorageModeSource = new System.Collections.Generic.KeyValuePair<ZALVIRIO.SCADA.Database.DiskSpaceLimit.DataStorageMode, string>[2];
            DataStorageModeSource.SetValue(new System.Collections.Generic.KeyValuePair<ZALVIRIO.SCADA.Database.DiskSpaceLimit.DataStorageMode, string>(DataStorageMode.DeleteOldData, "删除旧的数据"), 0);
            DataStorageModeSource.SetValue(new System.Collections.Generic.KeyValuePair<ZALVIRIO.SCADA.Database.DiskSpaceLimit.DataStorageMode, string>(DataStorageMode.PauseStorage, "暂停存储"), 1);
        }
        /// <summary>
        /// Maps each retention policy name to itself for the RpName choice list. CreateDic writes
        /// through the indexer, so repeated calls add no duplicates.
        /// </summary>
        public Dictionary<string, string> Rpname_Dic = new Dictionary<string, string>();
        public override void LoadModel()
        {
            var model = (Model as DatabaseStrategies);
            // With no model, values come from a fresh DatabaseStrategies, which is not stored as
            // Model.
            if (model == null)
            {
                model = new DatabaseStrategies();
            }
            ExpirationTime = model.ExpirationTime;
            WarnPercent = model.DiskSpaceLimit.WarnPercent;
            CeilingPercent = model.DiskSpaceLimit.CeilingPercent;
            DataStorageMode = model.DiskSpaceLimit.StorageMode;
            RpName = model.RpName;
            AutoEnabled = model.AutoEnabled;
            // This runs after RpName is loaded, so that an empty stored name can take the module
            // name.
            CreateDic();
        }

        /// <summary>
        /// Writes into the existing model and its DiskSpaceLimit in place. Unlike LoadModel, it
        /// creates no fallback object.
        /// </summary>
        public override void SaveModel()
        {
            var model = (Model as DatabaseStrategies);
            model.ExpirationTime = ExpirationTime;
            model.DiskSpaceLimit.WarnPercent = WarnPercent;
            model.DiskSpaceLimit.CeilingPercent = CeilingPercent;
            model.DiskSpaceLimit.StorageMode = DataStorageMode;
            model.RpName = RpName;
            model.AutoEnabled = AutoEnabled;
        }

        public object Clone()
        {
            // Fills the dictionary before handing it on, because the copy has no module name of
            // its own. The copy then shares this same dictionary instance.
            CreateDic();
            var clone = new DatabaseStrategyViewModel
            {
                ParentViewModel = this,
                ExpirationTime = ExpirationTime,
                WarnPercent = WarnPercent,
                CeilingPercent = CeilingPercent,
                DataStorageMode = DataStorageMode,
                RpName = RpName,
                Rpname_Dic = Rpname_Dic,
                AutoEnabled = AutoEnabled
            };
            return clone;
        }

        public void SaveParentViewModel()
        {
            // The parent's setters run here, so its change notifications and percentage clamps
            // apply.
            if (ParentViewModel == null)
                return;
            ParentViewModel.ExpirationTime = ExpirationTime;
            ParentViewModel.WarnPercent = WarnPercent;
            ParentViewModel.CeilingPercent = CeilingPercent;
            ParentViewModel.DataStorageMode = DataStorageMode;
            ParentViewModel.RpName = RpName;
            ParentViewModel.AutoEnabled = AutoEnabled;
        }

        /// <summary>
        /// Always adds "autogen", adds the module name when there is one, and gives an empty RpName
        /// the module name. Example: module "Tag" and RpName "" give the choices autogen and Tag,
        /// with RpName "Tag". With no module name, an empty RpName becomes null.
        /// </summary>
        private void CreateDic()
        {
            Rpname_Dic[_autogen] = _autogen;
            if (_moudleName != null)
                Rpname_Dic[_moudleName] = _moudleName;
            if (string.IsNullOrEmpty(RpName))
            {
                RpName = _moudleName;
            }
        }
    }
}
