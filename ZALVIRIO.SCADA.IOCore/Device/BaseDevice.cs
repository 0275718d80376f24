using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IOCore.Channel;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.IOCore.Error;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IOCore.Device
{
    /// <summary>
    /// 设备基类：设备的变量在IoTags中。运行时每个设备一个采集循环：打开当前通道，按周期读变量，
    /// 处理客户端的写请求；通道打不开或读失败时变量质量变差，隔 RetryInterval 重连，不影响其他设备
    /// </summary>
    public abstract class BaseDevice : BaseObjCollection<IIOTag>
    {
        protected BaseDevice()
        {
            // The tags are owned by this device; Init reassigns Parent after edits.
            IoTags = new ObjectCollection<BaseDevice, IIOTag>(this);
        }

        /// <summary>
        /// 设备编码（资产编码），MES按它找设备
        /// </summary>
        public string AssetsCode { get; set; }

        /// <summary>
        /// MES设备型号
        /// </summary>
        public string MesModel { get; set; }

        /// <summary>
        /// MES设备名称
        /// </summary>
        public string MesDeviceName { get; set; }

        public ObjectCollection<BaseDevice, IIOTag> IoTags { get; set; }

        /// <summary>
        /// 驱动名称（驱动描述的 Name）
        /// </summary>
        public string DeviceType { get; set; }

        public string DeviceModels { get; set; }

        /// <summary>
        /// 所在设备组："IO" 或 "IO.组1.组2"
        /// </summary>
        public string DeviceGroupName { get; set; }

        /// <summary>
        /// 设备组名加设备名；没有组名时按所属对象
        /// </summary>
        [JsonIgnore]
        public override string FullName
        {
            // E.g. group "IO.G1" and name "D1" give "IO.G1.D1".
            get { return string.IsNullOrEmpty(DeviceGroupName) ? base.FullName : DeviceGroupName + "." + Name; }
        }

        public bool Enable { get; set; } = true;

        public ReadWriteMode ReadWriteMode { get; set; } = ReadWriteMode.ReadWrite;

        public string Script { get; set; }

        public bool ManualHandle { get; set; }

        public string SwitchChannelTag { get; set; }

        public string WorkChannelTag { get; set; }

        public string SwitchDeviceTag { get; set; }

        public string WorkDeviceTag { get; set; }

        /// <summary>
        /// 冗余通道（通道名，按切换顺序）与默认通道
        /// </summary>
        public List<string> RddcChannels { get; set; } = new List<string>();

        public string DefaultChannel { get; set; }

        /// <summary>
        /// 冗余设备组（设备全名，按切换顺序）与默认设备
        /// </summary>
        public List<string> RddcDevices { get; set; } = new List<string>();

        public string DefaultDevice { get; set; }

        /// <summary>
        /// 通讯超时（毫秒）
        /// </summary>
        public int Timeout { get; set; }

        public int DelayTime { get; set; }

        public int CommandInterval { get; set; }

        public FaultConfig FaultConfig { get; set; } = new FaultConfig();

        public ProtocolConfig ProtocolConfig { get; set; }

        public ChannelCollection Channels { get; set; } = new ChannelCollection();

        [JsonIgnore]
        public ChannelStatus ChannelStatus { get; protected set; } = ChannelStatus.Disconnect;

        [JsonIgnore]
        public DeviceStatus DeviceStatus { get; protected set; }

        /// <summary>
        /// 运行中的通道（与 Channels 同序）；IOController.Session 为正在使用的一个
        /// </summary>
        [JsonIgnore]
        public List<object> RuntimeChannels { get; } = new List<object>();

        [JsonIgnore]
        public DeviceController IOController { get; set; } = new DeviceController();

        [JsonIgnore]
        public bool IsRunning { get; private set; }

        /// <summary>
        /// 采集周期（毫秒）：变量地址中最小的正周期，没有时1000
        /// </summary>
        [JsonIgnore]
        public virtual int PollRate
        {
            get
            {
                // Recomputed on every access, which is once per loop cycle; e.g. cycles 500, 0 and
                // 200 give 200.
                var cycles = IoTags.Select(t => t.Address?.Cycle ?? 0).Where(c => c > 0).ToList();
                return cycles.Count > 0 ? cycles.Min() : 1000;
            }
        }

        /// <summary>
        /// Filled from client threads and drained only on the loop thread.
        /// </summary>
        private readonly ConcurrentQueue<KeyValuePair<IIOTag, object>> _writes = new ConcurrentQueue<KeyValuePair<IIOTag, object>>();
        /// <summary>
        /// Starts at 0; each write request, channel switch or Stop adds one wake-up.
        /// </summary>
        private readonly SemaphoreSlim _wake = new SemaphoreSlim(0);
        private CancellationTokenSource _cts;
        private Task _loop;
        /// <summary>
        /// Set by SwitchChannel on another thread and read by the loop.
        /// </summary>
        private volatile bool _reconnect;

        /// <summary>
        /// 新建设备时的默认通道
        /// </summary>
        public virtual Channel.Channel CreateDefalutChannel()
        {
            return new VirtualChannel { Name = "Channel1" };
        }

        /// <summary>
        /// 配置修改后：变量重新归属本设备
        /// </summary>
        public virtual void Init()
        {
            foreach (var tag in IoTags)
            {
                tag.Parent = this;
            }
        }

        /// <summary>
        /// 打开通道的链路；失败返回false
        /// </summary>
        protected virtual bool Connect(Channel.Channel channel)
        {
            return true;
        }

        /// <summary>
        /// 关闭链路
        /// </summary>
        protected virtual void Disconnect()
        {
        }

        /// <summary>
        /// 读全部变量并经 UpdateValue 更新；通讯失败返回false
        /// </summary>
        protected virtual bool ReadTags()
        {
            return true;
        }

        /// <summary>
        /// 把值写到设备
        /// </summary>
        protected virtual bool WriteTag(IIOTag tag, object value)
        {
            return false;
        }

        /// <summary>
        /// 启动采集循环；未启用的设备不启动
        /// </summary>
        public virtual bool Start()
        {
            if (!Enable)
            {
                DeviceStatus = DeviceStatus.Disable;
                return false;
            }
            // Already running: there is no restart, so Init and the channel list wait for the next
            // Stop and Start.
            if (IsRunning)
            {
                return true;
            }
            Init();
            RuntimeChannels.Clear();
            RuntimeChannels.AddRange(Channels);
            // The first channel; null when there are none, and Connect then receives null.
            IOController.Session = RuntimeChannels.FirstOrDefault();
            _cts = new CancellationTokenSource();
            // Set before the loop starts, so a Stop right after Start still cancels it.
            IsRunning = true;
            DeviceStatus = DeviceStatus.Run;
            var token = _cts.Token;
            // LongRunning gives the blocking loop its own thread instead of a pool thread.
            _loop = Task.Factory.StartNew(() => Run(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return true;
        }

        /// <summary>
        /// 停止采集循环并关闭链路
        /// </summary>
        public virtual bool Stop()
        {
            if (!IsRunning)
            {
                return true;
            }
            // Cleared first, so a second Stop returns at once.
            IsRunning = false;
            _cts.Cancel();
            _wake.Release();
            // The statuses below are set even if the loop has not ended within 5 seconds.
            _loop?.Wait(5000);
            DeviceStatus = DeviceStatus.Stop;
            ChannelStatus = ChannelStatus.Disconnect;
            return true;
        }

        /// <summary>
        /// 改用指定通道，下个周期重连
        /// </summary>
        public bool SwitchChannel(string channelName)
        {
            // Searches the configured Channels, matching names exactly.
            var channel = Channels.FirstOrDefault(c => c.Name == channelName);
            if (channel == null)
            {
                return false;
            }
            // Session is set before the flag, so the loop reconnects to the new channel.
            IOController.Session = channel;
            _reconnect = true;
            _wake.Release();
            return true;
        }

        /// <summary>
        /// 客户端的写请求：排入采集循环，写完 WriteValueStatus 为 Success 或 Failed
        /// </summary>
        public void RequestWrite(IIOTag tag, object value)
        {
            _writes.Enqueue(new KeyValuePair<IIOTag, object>(tag, value));
            _wake.Release();
        }

        private void Run(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // Only a live link is closed; when not connected, the next attempt already uses
                // the new Session.
                if (_reconnect && ChannelStatus == ChannelStatus.Normal)
                {
                    Close(ChannelStatus.Disconnect, DataQuality.NotConnected);
                }
                // Cleared on every pass, after the check.
                _reconnect = false;
                if (ChannelStatus != ChannelStatus.Normal)
                {
                    ChannelStatus = ChannelStatus.Connecting;
                    // Exceptions from Connect are logged and count as a failure.
                    if (!Try(() => Connect(IOController.Session as Channel.Channel)))
                    {
                        Close(ChannelStatus.Disconnect, DataQuality.NotConnected);
                        // RetryInterval is in seconds, so 5 gives 5000 ms; zero, unset or a null
                        // FaultConfig waits 3 seconds.
                        Wait(FaultConfig?.RetryInterval > 0 ? FaultConfig.RetryInterval * 1000 : 3000, token, false);
                        continue;
                    }
                    ChannelStatus = ChannelStatus.Normal;
                    DeviceStatus = DeviceStatus.Run;
                }
                // Writes run only while connected and before this cycle's read; requests queued
                // during an outage wait for the reconnect.
                while (_writes.TryDequeue(out var write))
                {
                    var tag = write.Key;
                    var value = write.Value;
                    // A failed write sets Failed but never closes the channel.
                    write.Key.WriteValueStatus = Try(() => WriteTag(tag, value)) ? WriteValueStatus.Success : WriteValueStatus.Failed;
                }
                // A failed read drops the link and marks the tags CommFailure, unlike a failed
                // connect, which marks them NotConnected.
                if (!Try(ReadTags))
                {
                    Close(ChannelStatus.Disconnect, DataQuality.CommFailure);
                    Wait(FaultConfig?.RetryInterval > 0 ? FaultConfig.RetryInterval * 1000 : 3000, token, false);
                    continue;
                }
                // A write request ends this wait early.
                Wait(PollRate, token, true);
            }
            // After cancellation the link is closed and every tag is marked NotConnected.
            Try(() => { Disconnect(); return true; });
            foreach (var tag in IoTags)
            {
                tag.UpdateQuality((ushort)DataQuality.NotConnected);
            }
        }

        private void Close(ChannelStatus status, DataQuality quality)
        {
            // Errors from Disconnect are logged and ignored, so the status and qualities are still
            // updated.
            Try(() => { Disconnect(); return true; });
            ChannelStatus = status;
            DeviceStatus = DeviceStatus.Fault;
            foreach (var tag in IoTags)
            {
                tag.UpdateQuality((ushort)quality);
            }
        }

        /// <summary>
        /// 等待下个周期；有写请求时提前醒来（重连等待只为停止而醒）
        /// </summary>
        private void Wait(int milliseconds, CancellationToken token, bool wakeOnWrite)
        {
            // A fixed deadline, so wake-ups that are ignored do not extend the wait.
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            // Cancellation throws out of the semaphore wait and simply ends the wait.
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var left = (int)(until - DateTime.UtcNow).TotalMilliseconds;
                    // In retry waits a write request's wake-up is used up and ignored while the
                    // write stays queued; only a channel switch or cancellation ends those waits
                    // early.
                    if (left <= 0 || _wake.Wait(left, token) && (wakeOnWrite || _reconnect))
                    {
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private bool Try(Func<bool> action)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                // Logged as a warning with the device's full name; the caller sees false.
                Logger.Warn(FullName + " " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 下载任务到设备（键为任务字段名），timeout为毫秒；支持任务下载的设备重写，其余设备返回失败
        /// </summary>
        public virtual InvokeResult LoadTask(Dictionary<string, object> task, int timeout)
        {
            return new InvokeResult { IsSuccess = false, ErrorCode = ErrorCode.Falt, Message = "设备不支持下载任务" };
        }

        public override IIOTag this[string name]
        {
            get { return IoTags[name]; }
        }

        public override List<string> GetKeys()
        {
            return IoTags.Keys;
        }

        public override List<IIOTag> GetValues()
        {
            return IoTags.Values;
        }

        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            // The parent is ignored; a name is unique when no tag has it.
            return IoTags[name] == null;
        }
    }
}
