/*
 * Holds an editable copy of the RDDC provided-services settings for a configuration screen. The
 * constructor seeds one on/off flag per project plug-in from the server host, apart from five
 * excluded names. LoadModel copies the settings object into the properties, and SaveModel writes
 * them back. Each property setter acts only when the value really changes: it updates the field,
 * calls SetModify(true) on the owning ConfigViewModel and raises PropertyChanged. LoadModel should
 * run before editing and SaveModel after, so the settings object and the properties stay in step.
 */
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.RDDC.Model.ProvidedServices;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Model = ZALVIRIO.SCADA.RDDC.Model;

namespace ZALVIRIO.SCADA.RDDCConfig.ViewModel
{
    /// <summary>
    /// Provided services ViewModel
    /// </summary>
    public class ProvidedServicesViewModel : BaseViewModel
    {
        #region Field

        /// <summary>
        /// Owner told of every edit through SetModify(true); the null-conditional calls let this be
        /// null without throwing.
        /// </summary>
        private readonly ConfigViewModel _configViewModel;

        /// <summary>
        /// RDDC settings
        /// </summary>
        private readonly Model.RDDCSettings _setting;

        /// <summary>
        /// ClockSyncService Enabled
        /// </summary>
        private bool _clockSync_Enabled;

        /// <summary>
        /// The ClockSyncService Cycle, in minutes
        /// </summary>
        private int _clockSync_Cycle;

        /// <summary>
        /// The project's RDDC will provide servcie
        /// </summary>
        private bool _defaultPrimary;

        /// <summary>
        /// Stays false until LoadModel copies the stored value in.
        /// </summary>
        private bool _canTwoPrimaryServices = false;
        #endregion

        #region Model property

        [Required(ErrorMessageResourceName = "E13003", ErrorMessageResourceType = typeof(ZALVIRIO.SCADA.RDDCConfig.Resources.Strings))]
        [Range(typeof(bool), "False", "True", ErrorMessageResourceName = "E13001", ErrorMessageResourceType = typeof(ZALVIRIO.SCADA.RDDCConfig.Resources.Strings))]
        public bool DefaultPrimary
        {
            get { return _defaultPrimary; }
            set
            {
                // Returns early on an equal value, so rebinding the same value neither marks the
                // configuration modified nor raises a change event.
                if (_defaultPrimary != value)
                {
                    _defaultPrimary = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged("DefaultPrimary");
                }
            }
        }


        [Required(ErrorMessageResourceName = "E13003", ErrorMessageResourceType = typeof(ZALVIRIO.SCADA.RDDCConfig.Resources.Strings))]
        [Range(typeof(bool), "False", "True", ErrorMessageResourceName = "E13010", ErrorMessageResourceType = typeof(ZALVIRIO.SCADA.RDDCConfig.Resources.Strings))]
        public bool ClockSync_Enabled
        {
            get { return _clockSync_Enabled; }
            set
            {
                if (value != _clockSync_Enabled)
                {
                    _clockSync_Enabled = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged("ClockSync_Enabled");
                }
            }
        }

        [Required(ErrorMessageResourceName = "E13003", ErrorMessageResourceType = typeof(ZALVIRIO.SCADA.RDDCConfig.Resources.Strings))]
        [Range(1, 30  /* min 1, max 30 */, ErrorMessageResourceName = "E13010", ErrorMessageResourceType = typeof(ZALVIRIO.SCADA.RDDCConfig.Resources.Strings))]
        public int ClockSync_Cycle
        {
            get
            {
                // An unset field of 0 is read as 1, the lowest allowed cycle. The getter stores
                // the 1 without raising PropertyChanged.
                if (_clockSync_Cycle == 0)
                {
                    _clockSync_Cycle = 1;
                }
                return _clockSync_Cycle;
            }
            set
            {
                // The equality check runs before clamping. Setting 45 while 30 is stored still
                // passes the check, clamps to 30, marks the configuration modified and raises the
                // event.
                if (value != _clockSync_Cycle)
                {
                    // Clamps into the 1 to 30 minute range that the Range attribute states: 0 or
                    // -3 becomes 1, and 31 or 45 becomes 30.
                    if (value <= 0)
                    {
                        value = 1;
                    }
                    else if (value > 30)
                    {
                        value = 30;
                    }
                    _clockSync_Cycle = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged("ClockSync_Cycle");
                }
            }
        }

        /// <summary>
        /// IOLinkInfo Enabled
        /// </summary>
        private bool _io_Enabled;

        /// <summary>
        /// Same change-only setter pattern as DefaultPrimary.
        /// </summary>
        public bool IOLink_Enabled
        {
            get { return _io_Enabled; }
            set
            {
                if (_io_Enabled != value)
                {
                    _io_Enabled = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged("IOLink_Enabled");
                }
            }
        }

        /// <summary>
        /// TagLinkInfo Enabled
        /// </summary>
        private bool _variable_Enabled;

        public bool TagLink_Enabled
        {
            get { return _variable_Enabled; }
            set
            {
                if (_variable_Enabled != value)
                {
                    _variable_Enabled = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged("TagLink_Enabled");
                }
            }
        }

        /// <summary>
        /// AlarmLinkInfo Enabled
        /// </summary>
        private bool _alarm_Enabled;

        public bool AlarmLink_Enabled
        {
            get { return _alarm_Enabled; }
            set
            {
                if (_alarm_Enabled != value)
                {
                    _alarm_Enabled = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged("AlarmLink_Enabled");
                }
            }
        }

        /// <summary>
        /// Permission Enabled
        /// </summary>
        private bool _permission_Enabled;


        public bool Permission_Enabled
        {
            get { return _permission_Enabled; }
            set
            {
                if (_permission_Enabled != value)
                {
                    _permission_Enabled = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged("Permission_Enabled");
                }
            }
        }



        /// <summary>
        /// DataService Enabled
        /// </summary>
        private bool _dataService_Enabled;

        public bool DataService_Enabled
        {
            get { return _dataService_Enabled; }
            set
            {
                if (_dataService_Enabled != value)
                {
                    _dataService_Enabled = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged("DataService_Enabled");
                }
            }
        }



        /// <summary>
        /// Copied to and from ProvidedServices.CanTwoPrimaryServices by LoadModel and SaveModel.
        /// </summary>
        public bool CanTwoPrimaryServices
        {
            get { return _canTwoPrimaryServices; }
            set
            {
                if (_canTwoPrimaryServices != value)
                {
                    _canTwoPrimaryServices = value;
                    _configViewModel?.SetModify(true);
                    OnPropertyChanged("CanTwoPrimaryServices");
                }
            }
        }
        /// <summary>
        /// Maps each eligible plug-in name to whether it appears in the stored Services list.
        /// SaveModel rebuilds Services from the true entries alone.
        /// </summary>
        public Dictionary<string, bool> MoudleRddcStatus = new Dictionary<string, bool>();
        #endregion


        protected override bool IsModelMap { get; set; } = true;

        #region ViewModel


        /// <summary>
        /// Model and Name are assigned here for the base class. The status dictionary is filled
        /// before LoadModel, so every key starts out false.
        /// </summary>
        public ProvidedServicesViewModel(ConfigViewModel configViewModel, Model.RDDCSettings settings)
        {
            _configViewModel = configViewModel;
            _setting = settings;
            Model = _setting.ProvidedServices;
            Name = "ProvidedServices";

            // 所有的除 RDDC 的
            var moudleNames = ZALVIRIO.SCADA.Common.ServerHostManager.GetServerHost().Project.PlugIns.Values.Select(item => item.Name).Where(t => t != "DataService" && t != "RDDC" && t != "HDA" && t != "NetService" && t != "ProgramServer");
            foreach (var mod in moudleNames)
            {
                // Dictionary.Add throws ArgumentException if two plug-ins share a name.
                MoudleRddcStatus.Add(mod, false);
            }
        }

        /// <summary>
        /// Assigning through the properties, not the fields, means ClockSync_Cycle clamps a stored
        /// value of 0 or 50 to 1 or 30.
        /// </summary>
        public override void LoadModel()
        {
            ClockSync_Cycle = _setting.ProvidedServices.ClockSync.SyncCycleTime;
            ClockSync_Enabled = _setting.ProvidedServices.ClockSync.Enabled;
            DefaultPrimary = _setting.ProvidedServices.DefaultPrimary;
            CanTwoPrimaryServices = _setting.ProvidedServices.CanTwoPrimaryServices;

            // Only turns matching entries on; entries that are already true stay true. A stored
            // service name with no matching key is skipped, so the next SaveModel drops it.
            foreach (var item in _setting.ProvidedServices.Services)
            {
                if (MoudleRddcStatus.ContainsKey(item))
                {
                    MoudleRddcStatus[item] = true;
                }
            }
        }
        /// <summary>
        /// Mirror of LoadModel. It writes the current property values back into the shared settings
        /// object.
        /// </summary>
        public override void SaveModel()
        {
            // Clearing first makes Services hold exactly the enabled plug-ins, in dictionary
            // enumeration order. With nothing enabled the list ends up empty.
            _setting.ProvidedServices.Services.Clear();
            _setting.ProvidedServices.Services.AddRange(MoudleRddcStatus.Where(t => t.Value == true).Select(t => t.Key));
            _setting.ProvidedServices.ClockSync.Enabled = ClockSync_Enabled;
            _setting.ProvidedServices.ClockSync.SyncCycleTime = ClockSync_Cycle;
            _setting.ProvidedServices.DefaultPrimary = DefaultPrimary;
            _setting.ProvidedServices.CanTwoPrimaryServices = CanTwoPrimaryServices;
        }

        /// <summary>
        /// Falls back to a default set when none of clock sync, IO link, tag link or alarm link is
        /// on. Permission_Enabled and DataService_Enabled are not checked.
        /// </summary>
        public void SetIfNoServiceEnabled()
        {
            if (!ClockSync_Enabled && !IOLink_Enabled && !TagLink_Enabled && !AlarmLink_Enabled)
            {
                // Clock sync stays off; only the three link services are switched on. Each setter
                // marks the configuration modified.
                IOLink_Enabled = true;
                TagLink_Enabled = true;
                AlarmLink_Enabled = true;
            }
        }
        #endregion
    }
}
