/*
 * Defines three bindable rows for service monitoring views: a name with a state, a connection with
 * local and remote ends, and a service with its display name, object count and timing values. Each
 * property stores its value and raises a change notification only when the new value differs.
 * Assigning the same value again therefore does not refresh bound controls. The timing values are
 * stored as given, with no unit applied here.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    /// <summary>
    /// Pairs a name with a state text; both start null.
    /// </summary>
    public class StateItem : UIModel
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                // Comparing first keeps repeated updates from firing notifications for unchanged
                // text.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private string _state;

        public string State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged("State");
                }
            }
        }
    }

    /// <summary>
    /// Describes one connection by its name and the texts for its local and remote ends.
    /// </summary>
    public class ConnItem : UIModel
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private string _local;

        public string Local
        {
            get { return _local; }
            set
            {
                if (_local != value)
                {
                    _local = value;
                    OnPropertyChanged("Local");
                }
            }
        }

        private string _remote;

        public string Remote
        {
            get { return _remote; }
            set
            {
                if (_remote != value)
                {
                    _remote = value;
                    OnPropertyChanged("Remote");
                }
            }
        }
    }

    /// <summary>
    /// Row for one service: its names, the number of objects and three timing values held as longs.
    /// </summary>
    public class ServiceItem : UIModel
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private string _displayName;

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        private long _objectsSerializeTime;

        public long ObjectsSerializeTime
        {
            get { return _objectsSerializeTime; }
            set
            {
                // The numeric properties use the same guard; since 0 is their starting value,
                // setting 0 first raises no notification.
                if (_objectsSerializeTime != value)
                {
                    _objectsSerializeTime = value;
                    OnPropertyChanged("ObjectsSerializeTime");
                }
            }
        }

        private int _objectsCount;

        public int ObjectsCount
        {
            get { return _objectsCount; }
            set
            {
                if (_objectsCount != value)
                {
                    _objectsCount = value;
                    OnPropertyChanged("ObjectsCount");
                }
            }
        }

        private long _servicesSerializeTime;

        public long ServicesSerializeTime
        {
            get { return _servicesSerializeTime; }
            set
            {
                if (_servicesSerializeTime != value)
                {
                    _servicesSerializeTime = value;
                    OnPropertyChanged("ServicesSerializeTime");
                }
            }
        }

        private long _servicesCallTime;

        public long ServicesCallTime
        {
            get { return _servicesCallTime; }
            set
            {
                if (_servicesCallTime != value)
                {
                    _servicesCallTime = value;
                    OnPropertyChanged("ServicesCallTime");
                }
            }
        }
    }

}
