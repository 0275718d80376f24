/*
 * Grid row for one retention policy, showing its name and duration read-only. A row is built
 * either from a configured RPConfig, through a RetentionPolicy that carries only the config's
 * name, or directly from a RetentionPolicy. Both constructors end in LoadModel, which copies Name
 * and Duration and clears the modified flag. A fixed hour, day and week table supplies the
 * duration unit choices and the default unit.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataHelper;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.HDA.Model;
using ZALVIRIO.SCADA.InfluxDB.Entities;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class RPItemViewModel : BaseCustomDataGridRow
    {
        #region Model

        private RetentionPolicyConfig _retentionPolicyConfig;
        /// <summary>
        /// 保留策略配置
        /// </summary>
        public RetentionPolicyConfig RetentionPolicyConfig
        {
            // Created empty on first read, so callers never get null.
            get { return _retentionPolicyConfig ?? (_retentionPolicyConfig = new RetentionPolicyConfig()); }
            set { _retentionPolicyConfig = value; }
        }
        protected override bool IsModelMap
        {
            get;
            set;
        } = true;
        #endregion

        /// <summary>
        /// Unit table keyed 0 to 2. The RPConfig constructor hands this same instance to
        /// DicDuration.
        /// </summary>
        Dictionary<int, string> _initDuration = new Dictionary<int, string> { { 0, "h" }, { 1, "d" }, { 2, "w" } };
        Dictionary<int, string> _dicDuration = new Dictionary<int, string>();
        public RPItemViewModel(RPItemsViewModel parent, RPConfig rp)
        {
            if (rp == null)
            {
                // A null config is replaced by a new one, so the row can still be built and
                // loaded.
                rp = new RPConfig();
            }
            this.Parent = parent;
            this.Model = rp;
            // LoadModel reads the row from a retention policy; the config carries only its name.
            this._retentionPolicy = new RetentionPolicy { Name = rp.Name };

            // The DicDuration setter marks the row modified; LoadModel below clears that flag.
            DicDuration = _initDuration;

            LoadModel();
        }

        /// <summary>
        /// This path sets neither Parent nor Model and leaves DicDuration as the empty dictionary.
        /// </summary>
        public RPItemViewModel(RetentionPolicy retentionPolicy)
        {
            this._retentionPolicy = retentionPolicy;
            LoadModel();
        }

        public override void LoadModel( )
        {
            try
            {
                Name = _retentionPolicy.Name;
                Duration = _retentionPolicy.Duration;

            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            // Cleared after the Name and Duration setters mark the row modified. This also happens
            // when reading the policy threw.
            IsModify = false;
        }

        public override void SaveModel()
        {

        }

        private string _timeUnit;
        /// <summary>
        /// 存储的时间单位名称
        /// </summary>
        public string TimeUnit
        {
            get
            {
                // On first read with nothing set, it takes the value of the first entry that
                // _initDuration enumerates and keeps that value.
                return _timeUnit ?? (_timeUnit = _initDuration.FirstOrDefault().Value);
            }

            set
            {
                if (_timeUnit != value)
                {
                    _timeUnit = value;

                }
            }
        }

        [CustomDatagridCol(ColumnType.TextBlock, "名称", "Name", Order = 0, MaxWidth = 200)]
        /// <summary>
        /// 策略名称
        /// </summary>
        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                // Only a real rename updates the stored name and asks the reference view, if one
                // exists, to show the new full name. The change notification is raised either way.
                if (value != base.Name)
                {
                    base.Name = value;
                    ScadaWindowManager.GetInstance<IReferenceView>()?.Display(FullName);
                }

                this.OnPropertyChanged("Name");
            }
        }

        private string _duration;
        [CustomDatagridCol(ColumnType.TextBlock, "持续时间", "Duration", Order = 1)]
        /// <summary>
        /// 持续时间
        /// </summary>
        public string Duration
        {
            get
            {
                return _duration;
            }

            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    this.IsModify = true;
                    this.OnPropertyChanged("Duration");
                }
            }
        }

        private RetentionPolicy _retentionPolicy;

        public Dictionary<int, string> DicDuration
        {
            get
            {
                return _dicDuration;
            }

            set
            {
                if (_dicDuration != value)
                {
                    _dicDuration = value;
                    this.IsModify = true;
                    this.OnPropertyChanged("DicDuration");
                }
            }
        }
    }
}
