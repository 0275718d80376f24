/*
 * Holds a device's name, type and enabled flag for binding. Each setter raises OnPropertyChanged
 * with its property name only when the new value differs, so bound views refresh only on real
 * changes.
 */
namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    /// <summary>
    /// 设备的状态ViewModel
    /// </summary>
    internal class DeviceStateViewModel : NotifyPropertyChanged
    {
        private string _name;

        private string _deviceType;

        private bool _enable;


        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Strings are compared by value, so null and an empty string count as different
                // and raise a notification.
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType
        {
            get
            {
                return _deviceType;
            }
            set
            {
                if (_deviceType != value)
                {
                    _deviceType = value;
                    OnPropertyChanged("DeviceType");
                }
            }
        }

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                // Setting the same bool again raises no notification.
                if (_enable != value)
                {
                    _enable = value;
                    OnPropertyChanged("Enable");
                }
            }
        }
    }
}
