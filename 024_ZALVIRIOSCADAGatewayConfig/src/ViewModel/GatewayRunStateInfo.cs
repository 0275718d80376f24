/*
 * Holds one gateway's run-state snapshot as bindable properties: machine, project name and path,
 * service start and power-on times, a running flag, counts of devices, IO points, alarms and tags,
 * plus version, authorization, serial, OS, file version, work status and connection values. Each
 * setter stores the value in its backing field and raises UIModel's OnPropertyChanged with the
 * property's name so bound views refresh. Most setters skip both steps when the new value equals
 * the stored one. MachineName, ProjectName and OSVersion notify on every assignment, and SN
 * ignores null or empty values.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Windows.Media.Animation;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    /// <summary>
    /// Notification names come from nameof, so renaming a property keeps its change notification in
    /// step with the binding path.
    /// </summary>
    public class GatewayRunStateInfo : UIModel
    {
        private string _machineName;

        public string MachineName
        {
            get { return _machineName; }
            set
            {
                // There is no equality check here, so assigning the same machine name again still
                // raises a change notification, unlike most setters in this class.
                _machineName = value;
                OnPropertyChanged(nameof(MachineName));
            }
        }


        private string _projectName;

        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                // This setter also notifies unconditionally, so each repeated identical assignment
                // refreshes the bindings.
                _projectName = value;
                OnPropertyChanged(nameof(ProjectName));
            }
        }

        private string _projectFullPath;

        public string ProjectFullPath
        {
            get { return _projectFullPath; }
            set
            {
                // String != compares contents, so reassigning an equal path held in a different
                // string instance raises nothing.
                if (value != _projectFullPath)
                {
                    _projectFullPath = value;
                    OnPropertyChanged(nameof(ProjectFullPath));
                }
            }
        }

        private DateTime _ServiceStartTime;

        public DateTime ServiceStartTime
        {
            get { return _ServiceStartTime; }
            set
            {
                // DateTime inequality compares ticks only. A value with the same ticks but a
                // different Kind (local versus UTC) counts as unchanged and is not stored.
                if (value != _ServiceStartTime)
                {
                    _ServiceStartTime = value;
                    OnPropertyChanged(nameof(ServiceStartTime));
                }
            }
        }

        private DateTime _GateWayPowerOnTime;

        public DateTime GateWayPowerOnTime
        {
            get { return _GateWayPowerOnTime; }
            set
            {
                if (value != _GateWayPowerOnTime)
                {
                    _GateWayPowerOnTime = value;
                    OnPropertyChanged(nameof(GateWayPowerOnTime));
                }
            }
        }

        private bool _IsRunning;

        public bool IsRunning
        {
            get { return _IsRunning; }
            set
            {
                if (value != _IsRunning)
                {
                    _IsRunning = value;
                    OnPropertyChanged(nameof(IsRunning));
                }
            }
        }

        private int _DeviceCount;

        public int DeviceCount
        {
            get { return _DeviceCount; }
            set
            {
                if (value != _DeviceCount)
                {
                    _DeviceCount = value;
                    OnPropertyChanged(nameof(DeviceCount));
                }
            }
        }

        private int _IOCount;

        public int IOCount
        {
            get { return _IOCount; }
            set
            {
                if (value != _IOCount)
                {
                    _IOCount = value;
                    OnPropertyChanged(nameof(IOCount));
                }
            }
        }

        private int _AlarmCount;

        public int AlarmCount
        {
            get { return _AlarmCount; }
            set
            {
                if (value != _AlarmCount)
                {
                    _AlarmCount = value;
                    OnPropertyChanged(nameof(AlarmCount));
                }
            }
        }

        private int _TagCount;

        public int TagCount
        {
            get { return _TagCount; }
            set
            {
                if (value != _TagCount)
                {
                    _TagCount = value;
                    OnPropertyChanged(nameof(TagCount));
                }
            }
        }

        /// <summary>
        /// This is a raw byte code; the class only stores it and notifies, without interpreting its
        /// values.
        /// </summary>
        private byte _projectState;

        public byte ProjectState
        {
            get { return _projectState; }
            set
            {
                if (value != _projectState)
                {
                    _projectState = value;
                    OnPropertyChanged(nameof(ProjectState));
                }
            }
        }

        private string _version;

        public string Version
        {
            get => _version;
            set
            {
                // The static object.Equals tolerates null on either side and compares two strings
                // by content, so it behaves like the != checks used elsewhere.
                if (!Equals(_version, value))
                {
                    _version = value;
                    OnPropertyChanged(nameof(Version));
                }
            }
        }

        private int _authorizationStatus;

        public int AuthorizationStatus
        {
            get => _authorizationStatus;
            set
            {
                if (value != _authorizationStatus)
                {
                    _authorizationStatus = value;
                    OnPropertyChanged(nameof(AuthorizationStatus));
                }
            }
        }

        private string _sn;

        public string SN
        {
            get => _sn;
            set
            {
                // Null or empty values are ignored entirely, so once SN holds a value it can be
                // replaced only by another non-empty string and never cleared. For example,
                // setting "" after "A1" leaves "A1".
                if (!string.IsNullOrEmpty(value) && _sn != value)
                {
                    _sn = value;
                    OnPropertyChanged(nameof(SN));
                }
            }
        }

        private string _oSVersion;

        public string OSVersion
        {
            get { return _oSVersion; }
            set
            {
                // This setter notifies on every assignment, even when the OS version string is
                // unchanged.
                _oSVersion = value;
                OnPropertyChanged(nameof(OSVersion));
            }
        }

        private string _FileVersion;

        public string FileVersion
        {
            get { return _FileVersion; }
            set
            {
                if (value != _FileVersion)
                {
                    _FileVersion = value;
                    OnPropertyChanged(nameof(FileVersion));
                }
            }
        }



        private WorkStatus _WorkStatus;

        public WorkStatus WorkStatus
        {
            get { return _WorkStatus; }
            set
            {
                if (value != _WorkStatus)
                {
                    _WorkStatus = value;
                    OnPropertyChanged(nameof(WorkStatus));
                }
            }
        }

        private bool _isRddcConnected;
        public bool IsRddcConnected
        {
            get { return _isRddcConnected; }
            set
            {
                // The same skip-if-unchanged rule applies here; the class only stores the flag and
                // takes no action on connection changes.
                if (_isRddcConnected != value)
                {
                    _isRddcConnected = value;
                    OnPropertyChanged(nameof(IsRddcConnected));
                }
            }
        }
    }
}
