/*
 * Edits a CacheConfig: the constructor loads its file path, persistence time and broken-link data
 * mode into bindable properties, and SaveModel writes them back to the same object. IsCache is not
 * stored anywhere; it is derived from the mode and is true only for CacheAndTransition.
 */
using ZALVIRIO.SCADA.DataService.Cache;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class CacheConfigViewModel : BaseViewModel
    {
        private CacheConfig _cacheConfig;

        public CacheConfigViewModel(CacheConfig cacheConfig)
        {
            this._cacheConfig = cacheConfig;
            LoadModel();
        }

        private bool _isCache;
        public bool IsCache
        {
            get { return _isCache; }
            set
            {
                if (value != _isCache)
                {
                    _isCache = value;
                    OnPropertyChanged("IsCache");
                }
            }
        }

        private string _CacheFilePath;
        [DisplayName("文件路径")]
        public string CacheFilePath
        {
            get { return _CacheFilePath; }
            set
            {
                if (value != _CacheFilePath)
                {
                    _CacheFilePath = value;
                    OnPropertyChanged("CacheFilePath");
                }
            }
        }

        private BrokeDataMode _brokeDataMode;
        [DisplayName("断线时数据处理")]
        public BrokeDataMode BrokeDataMode
        {
            get { return _brokeDataMode; }
            set
            {
                // This setter has no equality check, so every assignment recomputes IsCache and
                // raises the BrokeDataMode change, even when the value is the same.
                if (value == BrokeDataMode.CacheAndTransition)
                    IsCache = true;
                else
                    IsCache = false;
                _brokeDataMode = value;
                OnPropertyChanged("BrokeDataMode");
            }
        }

        private int _PersistenceTime;
        [DisplayName("缓存时间(分)")]
        public int PersistenceTime
        {
            get { return _PersistenceTime; }
            set
            {
                if (value != _PersistenceTime)
                {
                    // Zero and negative minutes are ignored and the old value stays. On the first
                    // load a config holding 0 or -5 therefore leaves the field at its default 0.
                    if (value <= 0)
                        return;

                    _PersistenceTime = value;
                    OnPropertyChanged("PersistenceTime");
                }
            }
        }

        protected override bool IsModelMap { get; set; }
        public override void LoadModel()
        {
            CacheFilePath = _cacheConfig.CacheFilePath;
            PersistenceTime = _cacheConfig.PersistenceTime;
            // The mode is set last, and its setter brings IsCache in line with the loaded mode.
            BrokeDataMode = _cacheConfig.BrokeDataMode;
        }

        public override void SaveModel()
        {
            // IsCache is not written back because it only follows BrokeDataMode.
            _cacheConfig.CacheFilePath = CacheFilePath;
            _cacheConfig.PersistenceTime = PersistenceTime;
            _cacheConfig.BrokeDataMode = BrokeDataMode;
        }
    }
}
