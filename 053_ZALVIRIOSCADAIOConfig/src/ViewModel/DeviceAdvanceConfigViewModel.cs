/*
 * Edits a device's fault-handling and communication-timing settings as bindable properties for a
 * configuration screen. LoadModel copies values from the device's FaultConfig and from the device
 * itself into these properties, and SaveModel writes them back. SaveModel writes to the fault
 * config object captured by LoadModel, so LoadModel must run first or nothing reaches the device.
 * Each setter ignores an unchanged value, and all setters except ReadWriteMode also ignore
 * negatives. An accepted change sets IsModify and raises a change notification, and a completed
 * save clears IsModify again.
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IOCore.Device;
using System;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class DeviceAdvanceConfigViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// Null until LoadModel runs; while it is null SaveModel skips every write, including the
        /// device timing fields.
        /// </summary>
        FaultConfig _faultConfig;
        private int _errorCounts;
        [DisplayName("失败次数")]
        public int ErrorCounts
        {
            get { return _errorCounts; }
            set
            {
                if (_errorCounts != value)
                {
                    // A negative value is dropped without a notification, so the stored value
                    // stays as it was.
                    if (value < 0)
                        return;
                    _errorCounts = value;
                    IsModify = true;
                    OnPropertyChanged("ErrorCounts");
                }
            }
        }

        private HandleTypes _handleType;
        /// <summary>
        /// 处理方式
        /// </summary>
        [DisplayName("处理方式")]
        public HandleTypes HandleType
        {
            get { return _handleType; }
            set
            {
                if (_handleType != value)
                {
                    // The check compares the enum's underlying number, so any handling type below
                    // zero is rejected just like the integer settings.
                    if (value < 0)
                        return;
                    IsModify = true;
                    _handleType = value;
                    OnPropertyChanged("HandleType");
                }
            }
        }

        /// <summary>
        /// These field initializers give the values shown before LoadModel runs, for example 120 s
        /// here and 1000 ms for Timeout; a negative value loaded from the device leaves the default
        /// in place.
        /// </summary>
        private int _retryInterval = 120;
        /// <summary>
        /// 重试间隔(S)
        /// </summary>
        [DisplayName("重试间隔(S)")]
        public int RetryInterval
        {
            get { return _retryInterval; }
            set
            {
                if (_retryInterval != value)
                {
                    if (value < 0)
                        return;
                    IsModify = true;
                    _retryInterval = value;
                    OnPropertyChanged("RetryInterval");
                }
            }
        }

        private int _duration = 60;
        /// <summary>
        /// 低速持续时间(min)
        /// </summary>
        [DisplayName("低速持续时间(min)")]
        public int Duration
        {
            get { return _duration; }
            set
            {
                if (_duration != value)
                {
                    if (value < 0)
                        return;
                    IsModify = true;
                    _duration = value;
                    OnPropertyChanged("Duration");
                }
            }
        }

        private int _commandRetryCount = 3;
        /// <summary>
        /// 命令重试次数
        /// </summary>
        [DisplayName("命令重试次数")]
        public int CommandRetryCount
        {
            get { return _commandRetryCount; }
            set
            {
                if (_commandRetryCount != value)
                {
                    if (value < 0)
                        return;
                    IsModify = true;
                    _commandRetryCount = value;
                    OnPropertyChanged("CommandRetryCount");
                }
            }
        }

        private int _delayTime = 500;
        /// <summary>
        /// 延迟时间(ms)
        /// </summary>
        [DisplayName("延迟时间(ms)")]
        public int DelayTime
        {
            get { return _delayTime; }
            set
            {
                if (_delayTime != value)
                {
                    if (value < 0)
                        return;
                    IsModify = true;
                    _delayTime = value;
                    OnPropertyChanged("DelayTime");
                }
            }
        }

        private int _timeout = 1000;
        /// <summary>
        /// 通讯超时（ms)
        /// </summary>
        [DisplayName("通讯超时(ms)")]
        public int Timeout
        {
            get { return _timeout; }
            set
            {
                if (_timeout != value)
                {
                    if (value < 0)
                        return;
                    IsModify = true;
                    _timeout = value;
                    OnPropertyChanged("Timeout");
                }
            }
        }

        private int _commandInterval = 30;
        /// <summary>
        /// 命令间隔（ms)
        /// </summary>
        [DisplayName("命令间隔(ms)")]
        public int CommandInterval
        {
            get { return _commandInterval; }
            set
            {
                if (_commandInterval != value)
                {
                    if (value < 0)
                        return;
                    IsModify = true;
                    _commandInterval = value;
                    OnPropertyChanged("CommandInterval");
                }
            }
        }

        private ReadWriteMode _readWriteMode;
        /// <summary>
        /// 读写方式
        /// </summary>
        [DisplayName("读写方式")]
        public ReadWriteMode ReadWriteMode
        {
            get { return _readWriteMode; }
            set
            {
                // Unlike the other settings there is no range check, so any ReadWriteMode value is
                // accepted.
                if (_readWriteMode != value)
                {
                    IsModify = true;
                    _readWriteMode = value;
                    OnPropertyChanged("ReadWriteMode");
                }
            }
        }

        /// <summary>
        /// The device is handed to the base class, which exposes it as Device; the properties keep
        /// their defaults until LoadModel is called.
        /// </summary>
        public DeviceAdvanceConfigViewModel(BaseDevice device)
            : base(device)
        {

        }

        /// <summary>
        /// Values go through the property setters, so any value that differs from the current one
        /// sets IsModify and raises a notification. After loading, IsModify can therefore be true
        /// even though nothing was edited.
        /// </summary>
        public override void LoadModel()
        {
            // Device.FaultConfig must be non-null, since its members are read directly on the
            // following lines.
            _faultConfig = Device.FaultConfig;

            ErrorCounts = _faultConfig.ErrorCounts;
            HandleType = _faultConfig.HandleType;
            RetryInterval = _faultConfig.RetryInterval;
            Duration = _faultConfig.Duration;
            CommandRetryCount = _faultConfig.CommandRetryCount;

            // These four settings come from the device itself rather than from its fault config.
            DelayTime = Device.DelayTime;
            Timeout = Device.Timeout;
            CommandInterval = Device.CommandInterval;
            ReadWriteMode = Device.ReadWriteMode;
        }

        /// <summary>
        /// Writes the fault config values first and then the device timing values. Any exception is
        /// logged and not rethrown.
        /// </summary>
        public override void SaveModel()
        {
            try
            {
                if (null != _faultConfig)
                {
                    _faultConfig.ErrorCounts = ErrorCounts;
                    _faultConfig.HandleType = HandleType;
                    _faultConfig.RetryInterval = RetryInterval;
                    _faultConfig.Duration = Duration;
                    _faultConfig.CommandRetryCount = CommandRetryCount;
                    Device.Timeout = Timeout;
                    Device.DelayTime = DelayTime;
                    Device.CommandInterval = CommandInterval;
                    Device.ReadWriteMode = ReadWriteMode;
                }
                // Reached only if every write succeeded; a throwing write jumps to the catch block
                // and leaves IsModify true, so the edits still count as unsaved.
                IsModify = false;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
    }
}
