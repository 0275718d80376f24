/*
 * Models a polled field device for the SCADA layer. A background scan thread, started once by
 * BeginListen, repeatedly calls OnScan, or fakes a pass when Simulated. After each pass it updates
 * the connection state and the scan-period and last-scan system registers, then waits PollRate ms.
 * Registers live in four dictionaries (listened, memory, user-defined alias, system), and their
 * PropertyChanged notifications are forwarded as RegValueChanged and RegReadValueChanged. Three
 * timers toggle pulse registers. Writes all funnel into the abstract WriteReg, wrapped by async,
 * retry, bit and multi-register helpers. The expected order is construct, optionally
 * SetRegAnnotation, BeginListen, Pause/Resume as needed, then Dispose.
 */
using Newtonsoft.Json;
using SCADA.Comm;
using SCADA.Drive;
using SCADA.Expression;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace SCADA
{
    /// <summary>
    /// Subclasses supply the protocol: WriteReg, and normally OnScan, GetRegArea, GetRegsRange,
    /// ReadNReg and GetWriteByte. The base versions of these return null, empty lists or a
    /// Comm-state check.
    /// </summary>
    public abstract class BaseDevice : IDevice, IDisposable, INotifyPropertyChanged
    {
        public const string SystemTag_StartTime = "Sys_StartTime";
        public const string SystemTag_ConnectState = "Sys_ConnectState";
        public const string SystemTag_ScanPeriod = "Sys_ScanPeriod";
        public const string SystemTag_DeviceId = "Sys_DeviceId";
        public const string SystemTag_Barcode = "Sys_Barcode";
        public const string SystemTag_100msPlus = "Sys_100msPlus";
        public const string SystemTag_1sPlus = "Sys_1sPlus";
        public const string SystemTag_1minPlus = "Sys_1minPlus";
        public const string SystemTag_LastScanTime = "Sys_LastScanTime";

        /// <summary>
        /// Each elapse flips one pulse register between 0 and 1, so a register toggled every 50 ms
        /// forms a square wave with a 100 ms period. Likewise 500 ms gives 1 s and 30000 ms gives 1
        /// min. TickTimer_Elapsed tells the three timers apart only by their Interval value.
        /// </summary>
        private readonly System.Timers.Timer tickTimer50 = new System.Timers.Timer(50);
        private readonly System.Timers.Timer tickTimer500 = new System.Timers.Timer(500);
        private readonly System.Timers.Timer tickTimer30s = new System.Timers.Timer(30000);

        #region 变量
        /// <summary>
        /// Shared bit area named "Sys", used by the connection-state register and the three pulse
        /// registers.
        /// </summary>
        private RegArea SystemBitArea { get; set; } = new RegArea()
        {
            AreaName = "Sys",
            RegDataType = RegDataType.Bit,
        };
        /// <summary>
        /// Shared double-word area named "Sys", used by the time, scan-period, device-id and
        /// barcode system registers.
        /// </summary>
        private RegArea SystemWordArea { get; set; } = new RegArea()
        {
            AreaName = "Sys",
            RegDataType = RegDataType.DoubleWord,
        };

        private bool _Simulated = false;

        private Dictionary<String, RegExpression> ExpressionCache { get; set; } = new Dictionary<string, RegExpression>();

        /// <summary>
        /// 扫描线程,启动后一直扫描
        /// </summary>
        protected Thread ScanThread;

        /// <summary>
        /// 是否开始扫描
        /// </summary>
        protected bool IsBeginScan = false;
        /// <summary>
        /// 已经读取的次数
        /// </summary>
        protected int ReadCount = 0;

        /// <summary>
        /// 需要监听的Reg
        /// </summary>
        public Dictionary<string, RegInfo> ListenReg { get; protected set; } = new Dictionary<string, RegInfo>();
        /// <summary>
        /// 内存变量读取
        /// </summary>
        public Dictionary<string, RegInfo> MemonryReg { get; private set; } = new Dictionary<string, RegInfo>();
        /// <summary>
        ///用户自定义的变量读取
        /// </summary>
        public Dictionary<string, RegInfo> UserDefinedReg { get; set; } = new Dictionary<string, RegInfo>();
        /// <summary>
        /// 系统变量,内建变量名变量
        /// </summary>
        private Dictionary<string, Drive.RegInfo> _systemReg;
        /// <summary>
        /// Filled once by SystemRegInit in the constructor and keyed by the SystemTag_ constants.
        /// BeginListen and the ConnectState setter index it directly, so those keys must stay
        /// present.
        /// </summary>
        public Dictionary<string, RegInfo> SystemReg { get { return _systemReg; } }
       
        /// <summary>
        /// Direct references to the same RegInfo objects held in _systemReg, so the scan loop and
        /// timers can update them without a dictionary lookup.
        /// </summary>
        private Drive.RegInfo connectStateReg;
        private Drive.RegInfo scanPeriodReg;
        private Drive.RegInfo deviceIdReg;
        private Drive.RegInfo barcodeReg;
        private Drive.RegInfo _100msPlusReg;
        private Drive.RegInfo _1sPlusReg;
        private Drive.RegInfo _1minPlusReg;
        private Drive.RegInfo lastScanTimeReg;
        private Drive.RegInfo startTimeReg;
        /// <summary>
        /// 设备注解,指定改地址实际含义
        /// </summary>
        public readonly Dictionary<string, RegAnnotation> RegAnnotations = new Dictionary<string, RegAnnotation>();

        /// <summary>
        /// 设备变量注解，可用名称访问变量地址
        /// </summary>
        protected Dictionary<string, Drive.RegAnnotation> VariableInfos { get; set; } = new Dictionary<string, Drive.RegAnnotation>();

        /// <summary>
        /// 同一组的寄存器数组的缓存
        /// </summary>
        internal readonly ConcurrentDictionary<string, Dictionary<string, RegInfo>> RegPackageBuffer = new ConcurrentDictionary<string, Dictionary<string, RegInfo>>();

        string _DeviceID;
        int _deviceAddress;
        private Comm.ConnectStates _ConnectState;
        private int _ScanPeriod;
        private int _PollRate;
        #region 事件

        /// <summary>
        /// 连接状态改变
        /// </summary>
        public event EventHandler<ConnectStateChangedEventArgs> ConnectStateChanged;

        /// <summary>
        /// 寄存器值更改
        /// </summary>
        public event EventHandler<RegValueChangedEventArgs> RegValueChanged;
        /// <summary>
        /// 寄存器单次扫描值更改
        /// </summary>
        public event EventHandler<RegReadValueChangedEventArgs> RegReadValueChanged;

        /// <summary>
        /// Raised by OnAlarmTrigger only when the alarm's code is not already active.
        /// </summary>
        public event EventHandler<AlarmTriggedEventArgs> AlarmTriggered;

        /// <summary>
        /// Raised by OnAlarmReset only when the alarm's code was active.
        /// </summary>
        public event EventHandler<AlarmTriggedEventArgs> AlarmReset;

        /// <summary>
        /// 扫描完成
        /// </summary>
        public event EventHandler<EventArgs> ScanCompleted;

        /// <summary>
        /// 属性更改
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Set to local DateTime.Now at the start of each BeginListen call.
        /// </summary>
        public System.DateTime StartTime { get; set; }

        /// <summary>
        /// Optional; every use in this class is null-conditional, so leaving it null simply
        /// disables logging.
        /// </summary>
        public log4net.ILog Log { get; set; }

        /// <summary>
        /// Holds the text given to the string overload of BeginListen, with CRLF pairs removed and
        /// trimmed.
        /// </summary>
        public string ListenRegNames { get; set; }

        /// <summary>
        /// When a subclass sets this, the scan loop rebuilds its read packages from ListenReg after
        /// the current pass, clears CmdBuffer and resets the flag.
        /// </summary>
        protected bool PackageIsChanged { get; set; }
        /// <summary>
        /// Toggling this also pushes the flag to Comm when one is attached. While true, the scan
        /// loop skips OnScan and WriteMulReg writes values straight into the RegInfo objects.
        /// </summary>
        public bool Simulated
        {
            get
            {
                return _Simulated;
            }
            set
            {
                if (value != _Simulated)
                {
                    _Simulated = value;
                    if (this.Comm != null)
                    {
                        this.Comm.Simulated = _Simulated;
                    }
                    OnPropertyChanged(nameof(Simulated));
                }
            }
        }
        /// <summary>
        /// Becomes true after the first successful scan pass.
        /// </summary>
        public bool IsReady { get; protected set; }

        /// <summary>
        /// 监听的变量值最后一次改变时间
        /// </summary>
        public System.DateTime LastValueChangeTime { get; set; }

        /// <summary>
        /// Derived from the active-alarm map; OnAlarmTrigger and OnAlarmReset raise PropertyChanged
        /// for it whenever the map changes.
        /// </summary>
        public bool IsAlarmed { get { return Alarms.Count > 0; } }
        /// <summary>
        /// Keyed by AlarmCode, so at most one active alarm per code; concurrent because alarms may
        /// be raised from threads other than the scan thread.
        /// </summary>
        private ConcurrentDictionary<string, Alarm> Alarms { get; set; } = new ConcurrentDictionary<string, Alarm>();

        /// <summary>
        /// Returns a snapshot list, so callers can iterate while alarms are added or removed.
        /// </summary>
        public List<Alarm> GetAlarms()
        {
            return Alarms.Values.ToList();
        }

        public string DeviceGroup { get; set; }

        /// <summary>
        /// 发出心跳的间隔寄存器地址
        /// </summary>
        public string HeartHeatRegName { get; set; } = "";

        /// <summary>
        /// Failure threshold used by ReadNGCnt; at or above it the device is marked disconnected.
        /// </summary>
        protected int ReadNGCntOut = 3;

        /// <summary>
        /// Starts at -1, which matches neither the threshold branch nor the zero branch, so the
        /// initial value implies no connection change.
        /// </summary>
        private int _ReadNGCnt = -1;
        /// <summary>
        /// 读取错误次数超过3次当作断开
        /// </summary>
        public int ReadNGCnt
        {
            get
            {
                return _ReadNGCnt;
            }
            // Example with ReadNGCntOut = 3: setting 3 or more forces UnConnect; setting 0 forces
            // Connected only if ReadCount > 0; values 1 and 2 leave ConnectState unchanged.
            // PropertyChanged fires on every assignment, even when the value is the same.
            set
            {
                _ReadNGCnt = value;
                OnPropertyChanged(nameof(ReadNGCnt));
                if (value >= ReadNGCntOut)
                {
                    this.ConnectState = SCADA.Comm.ConnectStates.UnConnect;
                }
                else
                {
                    if (value == 0 && this.ReadCount > 0)
                    {
                        this.ConnectState = SCADA.Comm.ConnectStates.Connected;
                    }
                }
            }
        }

        /// <summary>
        /// 需要写入的指令缓存
        /// </summary>
        protected readonly ConcurrentDictionary<string, BaseCmd> CmdBuffer = new ConcurrentDictionary<string, BaseCmd>();
        protected readonly ConcurrentDictionary<string, string> RegLenRegRangeName = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Starts signaled so the scan loop runs. Pause resets it to block the loop at the top of
        /// the next pass; Resume sets it again. Dispose sets it so a paused thread can wake and see
        /// IsBeginScan = false.
        /// </summary>
        private readonly ManualResetEvent PauseLock = new ManualResetEvent(true);

        /// <summary>
        ///监听的所有PLC变量地址信息
        /// </summary>
        public List<RegArea> RegAreas { get; set; } = new List<RegArea>();

        /// <summary>
        /// 标签数据编码格式，Ascci、Unicode，默认Ascci
        /// </summary>
        public CodeType CodeType { get; set; } = CodeType.ASCII;

        /// <summary>
        /// 设备绑定的对象，在ListenDevice中调用其方法来进行绑定
        /// </summary>
        public string TargetDevice { get; protected set; } = "";
        #endregion

        /// <summary>
        /// Builds the system registers first, so SystemReg is non-null before any subclass
        /// constructor body or BeginListen uses it.
        /// </summary>
        protected BaseDevice()
        {
            SystemRegInit();
        }

        /// <summary>
        /// The single write primitive; every write helper below (retry, async, bit, object and
        /// multi-register writes) ends up here.
        /// </summary>
        public abstract ExecuteResult<bool> WriteReg(string regName, params int[] @params);

        #region 启动监听
        /// <summary>
        /// Can be called only once per instance; a second call throws while IsBeginScan is true.
        /// The pollRate passes through the PollRate setter, which raises values below 5 to 10.
        /// </summary>
        public virtual void BeginListen(List<string> regNames, int pollRate = 500)
        {
            StartTime = DateTime.Now;
            // Seeded from a new GUID hash rather than the clock, so devices started at the same
            // instant draw different simulated scan delays.
            Random randomTime = new Random(Guid.NewGuid().GetHashCode());
            if (this.IsBeginScan)
            {
                throw new Exception("监听已经启动不要重复监听");
            }
            this.IsBeginScan = true;
            // OnBeforeScan runs before RegReadingRegister so that registers it adds to ListenReg
            // already exist when the change handlers are attached.
            this.OnBeforeScan(regNames);
            this.RegReadingRegister();
            this.PollRate = pollRate;
            // Publishes the current DeviceID through the Sys_DeviceId system register.
            SystemReg[SystemTag_DeviceId].StringValue = this.DeviceID;

            ScanThread = new Thread(() =>
            {
                // Waits 1 s before the first pass.
                Thread.Sleep(1000);
                Stopwatch sw = new Stopwatch();
                ScadaExtersion.PrintDebugLine(this.DeviceID + " is start listen");
                this.RunState = Drive.RunState.Runing;
                while (this.IsBeginScan)
                {
                    // Blocks with no timeout while paused; returns at once when PauseLock is
                    // signaled.
                    this.PauseLock.WaitOne(-1);
                    sw.Restart();
                    bool success = false;
                    try
                    {
                        // Simulated pass: sleeps a random 10–29 ms for a TcpComm and 80–99 ms
                        // otherwise (Next's upper bound is exclusive). It then stamps every
                        // listened register as updated and counts the pass as successful.
                        if (Simulated)
                        {
                            if (this.Comm is SCADA.Comm.TcpComm)
                            {
                                Thread.Sleep(randomTime.Next(10, 30));
                            }
                            else
                            {
                                Thread.Sleep(randomTime.Next(80, 100));
                            }
                            success = true;
                            var lastUpdateTime = DateTime.Now;
                            foreach (var item in this.ListenReg.Values)
                            {
                                item.LastUpdateTime = lastUpdateTime;
                            }
                        }
                        else
                        {
                            // Subclass scan; the base version only reports whether Comm is
                            // connected.
                            success = this.OnScan();
                        }
                        if (success)
                        {
                            // A successful pass always sets Connected, so a device recovers
                            // automatically once OnScan succeeds again.
                            this.ConnectState = SCADA.Comm.ConnectStates.Connected;
                            this.IsReady = true;
                            this.OnScanCompleted();

                            if (this.ListenReg.Count > 0)
                            {
                                // Guarded because Max throws on an empty sequence. The result is
                                // the latest change time across all listened registers.
                                LastValueChangeTime = this.ListenReg.Max(t => t.Value.LastValueChangeTime);
                            }
                            // Stored as text with millisecond precision in the Sys_LastScanTime
                            // register.
                            lastScanTimeReg.StringValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        }
                        else
                        {
                            this.ConnectState = SCADA.Comm.ConnectStates.UnConnect;
                        }

                        /*变量变动时对串口通讯来说,重新定制要读取的变量 */
                        if (this.PackageIsChanged)
                        {
                            // Only entries whose key equals the register's own RegName are passed,
                            // so alias keys never produce duplicate packages.
                            GetRegsRange(this.ListenReg.Where(t => t.Key == t.Value.RegName).ToDictionary(t => t.Key, t => t.Value));
                            // Cached commands were built for the old packages and would be stale,
                            // so they are discarded for regeneration.
                            this.CmdBuffer.Clear();
                            this.PackageIsChanged = false;
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Leaves the loop when the thread is aborted instead of treating it as a
                        // scan error.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure marks the device disconnected, and the loop keeps
                        // running on the next pass.
                        this.ConnectState = SCADA.Comm.ConnectStates.UnConnect;
                        Log?.Error(ex);
                    }
                    // Measures from just after the pause wait through the scan and bookkeeping,
                    // excluding the poll wait below. For example, a 40 ms OnScan gives a
                    // ScanPeriod of about 40.
                    ScanPeriod = (int)sw.ElapsedMilliseconds;
                    scanPeriodReg.Value =ScanPeriod;
                    scanPeriodReg.LastUpdateTime = DateTime.Now;

                    if (this.IsBeginScan)
                    {
                        // Waits PollRate ms in 10 ms sleeps, rechecking IsBeginScan so Dispose
                        // stops the loop within about one step. With PollRate 500 this is roughly
                        // 50 iterations. The endTime >= startTime test ends the wait early if the
                        // UTC clock jumps backwards.
                        var startTime = DateTime.UtcNow;
                        var endTime = DateTime.UtcNow;

                        while ((endTime - startTime).TotalMilliseconds < this.PollRate
                            && this.IsBeginScan && endTime >= startTime)
                        {
                            endTime = DateTime.UtcNow;
                            Thread.Sleep(10);
                        }
                    }
                }
            })
            {
                // Background thread, so a running scan does not keep the process alive.
                IsBackground = true
            };
            ScanThread.Start();
            // All three timers share one handler, which tells them apart by Interval.
            tickTimer50.Start();
            tickTimer50.Elapsed += TickTimer_Elapsed;

            tickTimer500.Start();
            tickTimer500.Elapsed += TickTimer_Elapsed;

            tickTimer30s.Start();
            tickTimer30s.Elapsed += TickTimer_Elapsed;

        }
        /// <summary>
        /// Builds read packages for a set of registers; the base returns an empty list, and the
        /// scan loop ignores the return value.
        /// </summary>
        protected virtual List<ListenPackage> GetRegsRange(Dictionary<string, RegInfo> regs) { return new List<ListenPackage>(); }

        /// <summary>
        /// Runs the toggle on a task so the timer thread is not held. Errors, including an
        /// unmatched interval that leaves tickReg null, are logged instead of thrown.
        /// </summary>
        private void TickTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var tick = sender as System.Timers.Timer;
                    Drive.RegInfo tickReg = null;
                    if (tick.Interval == 50)
                    {
                        tickReg=_100msPlusReg;
                    }
                    else if (tick.Interval == 500)
                    {
                        tickReg = _1sPlusReg;
                    }
                    if(tick.Interval == 30000)
                    {
                        tickReg = _1minPlusReg;
                    }
                    // Starting from the initial 0: 0+1 mod 2 = 1, then 1+1 mod 2 = 0, giving an
                    // alternating pulse value.
                    tickReg.Value = (tickReg.Value + 1) % 2;
                    tickReg.LastUpdateTime = DateTime.Now;
                }
                catch (Exception ex)
                {
                    this.Log?.Error(ex);
                }
            });
           
        }


        /// <summary>
        /// Re-adds each existing ListenReg entry through AddVarToListenReg. Because the keys
        /// already exist, this only fills in missing alias entries in UserDefinedReg from each
        /// register's Comment.Variable.
        /// </summary>
        public virtual bool OnBeforeScan(List<string> regNames)
        {
            /*变量变动时对串口通讯来说,重新定制要读取的变量 */
            if (this.ListenReg != null)
            {
                // Iterates over a copy, because AddVarToListenReg may modify ListenReg and
                // enumerating the live dictionary would then throw.
                foreach (var reg in this.ListenReg.ToDictionary(t => t.Key, t => t.Value))
                {
                    this.AddVarToListenReg(reg.Key, reg.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// 变量更改时主动触发事件RegValueChanged
        /// </summary>
        protected void RegReadingRegister()
        {
            // Each subscription is removed before being added, so repeated calls from BeginListen
            // and HotLoadConfig never attach the handler twice.
            if (this.MemonryReg != null)
            {
                foreach (var reg in this.MemonryReg.Values)
                {
                    reg.PropertyChanged -= this.RegInfo_PropertyChanged;
                    reg.PropertyChanged += this.RegInfo_PropertyChanged;
                }
            }
            foreach (var reg in this.SystemReg.Values)
            {
                reg.PropertyChanged -= this.RegInfo_PropertyChanged;
                reg.PropertyChanged += this.RegInfo_PropertyChanged;
            }
            foreach (var reg in this.ListenReg.Values)
            {
                reg.PropertyChanged -= this.RegInfo_PropertyChanged;
                reg.PropertyChanged += this.RegInfo_PropertyChanged;
            }
        }
        /// <summary>
        /// Routes changes of Value to RegValueChanged and changes of Reading to
        /// RegReadValueChanged, each with old and new values. Exceptions thrown by subscribers are
        /// logged so they do not propagate back into the RegInfo property setter.
        /// </summary>
        protected void RegInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RegInfo regInfo = (RegInfo)sender;
            if (e.PropertyName == nameof(regInfo.Value))
            {
                try
                {
                    this.OnRegValueChanged(regInfo, new RegValueChangedEventArgs() { NewValue = regInfo.Value, OldValue = regInfo.OldValue });
                }
                catch (Exception ex)
                {
                    this.Log?.Error(ex);
                }
            }
            else if (e.PropertyName == nameof(regInfo.Reading))
            {
                try
                {
                    this.OnRegReadValueChanged(regInfo, new RegReadValueChangedEventArgs() { NewValue = regInfo.Reading, OldValue = regInfo.OldReading });
                }
                catch (Exception ex)
                {
                    this.Log?.Error(ex);
                }
            }
        }

        /// <summary>
        /// For a new key, adds the register and records it under its Comment.Variable alias when
        /// that differs from RegName, overwriting any earlier alias. For an existing key, an alias
        /// is added only if missing, and it points at the instance already stored rather than the
        /// one passed in.
        /// </summary>
        protected void AddVarToListenReg(string regName, RegInfo regInfo)
        {
            if (!this.ListenReg.ContainsKey(regName))
            {
                this.ListenReg.Add(regName, regInfo);
                if (regInfo.Comment?.Variable != null)
                {
                    if (regInfo.Comment.Variable != regInfo.RegName)
                        UserDefinedReg[regInfo.Comment.Variable] = regInfo;
                }
            }
            else
            {
                if (regInfo.Comment?.Variable != null)
                {
                    if (regInfo.Comment.Variable != regInfo.RegName
                        && !UserDefinedReg.ContainsKey(regInfo.Comment.Variable))
                        UserDefinedReg[regInfo.Comment.Variable] = this.ListenReg[regName];
                }
            }
        }

        /// <summary>
        /// Detaches the change handler before removal so the returned register no longer raises
        /// device events. Returns null when the key is absent.
        /// </summary>
        protected RegInfo RemoveListenReg(string regName)
        {
            RegInfo data;
            if (this.ListenReg.TryGetValue(regName, out data))
            {
                data.PropertyChanged -= this.RegInfo_PropertyChanged;
                this.ListenReg.Remove(regName);
                return data;
            }
            return null;
        }
        /// <summary>
        /// 循环扫描
        /// </summary>
        protected virtual bool OnScan()
        {
            // Default pass succeeds only while Comm exists and reports Connected; a null Comm
            // counts as failure.
            return this.Comm?.ConnectState == SCADA.Comm.ConnectStates.Connected;
        }
        public virtual void BeginListen(string regNames, int pollTime = 500)
        {          
            // The stored copy is cleaned, but splitting below uses the original text; null or
            // empty text starts listening with no registers.
            this.ListenRegNames = regNames?.Replace("\r\n", "").Trim();

            if (!string.IsNullOrEmpty(regNames))
            {
                var regs = TagExtersion.SplitRegNames(regNames);
                this.BeginListen(regs, pollTime);
            }
            else
            {
                this.BeginListen(new List<string>(), pollTime);
            }
        }

        /// <summary>
        /// The sender passed on is the RegInfo that changed, not the device.
        /// </summary>
        protected virtual void OnRegValueChanged(object sender, RegValueChangedEventArgs e)
        {
            RegValueChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Called after each successful scan pass; the body is empty.
        /// </summary>
        protected void OnScanCompleted()
        {
        }

        /// <summary>
        /// Duplicate triggers for an already active code are ignored, so subscribers and
        /// PropertyChanged fire once per activation.
        /// </summary>
        public virtual void OnAlarmTrigger(Alarm alarm)
        {
            if (!Alarms.ContainsKey(alarm.AlarmCode))
            {
                Alarms.TryAdd(alarm.AlarmCode, alarm);
                AlarmTriggered?.Invoke(this, new AlarmTriggedEventArgs() { Alarm = alarm });
                OnPropertyChanged(nameof(IsAlarmed));
            }
        }
        /// <summary>
        /// Closes the alarm instance passed in, not the stored one, and raises AlarmReset only if
        /// the code was active.
        /// </summary>
        public virtual void OnAlarmReset(Alarm alarm)
        {
            if (Alarms.ContainsKey(alarm.AlarmCode))
            {
                Alarm _;
                Alarms.TryRemove(alarm.AlarmCode, out _);
                alarm.Close();
                AlarmReset?.Invoke(this, new AlarmTriggedEventArgs() { Alarm = alarm });
                OnPropertyChanged(nameof(IsAlarmed));
            }
        }

        protected virtual void OnRegReadValueChanged(object sender, RegReadValueChangedEventArgs e)
        {
            RegReadValueChanged?.Invoke(sender, e);
        }
        #endregion
        #region Reg初始化
        /// <summary>
        /// Creates nine read-only system registers, all with RegKind.System and this device as
        /// Protocol. Connection state and the three pulses use the bit area; the others use the
        /// word area.
        /// </summary>
        private void SystemRegInit()
        {
            startTimeReg = new Drive.RegInfo()
            {
                RegName = SystemTag_StartTime,
                Protocol = this,
                RegKind = Drive.RegKind.System,
                RegArea = SystemWordArea,
                Comment = new Drive.RegAnnotation()
                {
                    ViewType = Drive.RegViewType.String,
                    Variable = SystemTag_StartTime,
                    Annotation = "启动时间",
                    IsReadOnly = true,
                }
            };
            // Its Value is written only by the ConnectState setter: 1 for Connected, 0 for any
            // other state.
            connectStateReg = new Drive.RegInfo()
            {
                RegName = SystemTag_ConnectState,
                Protocol = this,
                RegArea = SystemBitArea,
                RegKind = Drive.RegKind.System,
                Comment = new Drive.RegAnnotation()
                {
                    Variable = SystemTag_ConnectState,
                    Annotation = "连接状态,0:Unknow,\r\n1:Connected,2:UnConnected",
                    IsReadOnly = true,
                }
            };
            scanPeriodReg = new Drive.RegInfo()
            {
                RegName = SystemTag_ScanPeriod,
                Protocol = this,
                RegKind = Drive.RegKind.System,
                RegArea = SystemWordArea,
                Comment = new Drive.RegAnnotation()
                {
                    Variable = SystemTag_ScanPeriod,
                    Annotation = "扫描周期(ms)",
                    IsReadOnly = true,
                }
            };
            deviceIdReg = new Drive.RegInfo()
            {
                RegName = SystemTag_DeviceId,
                Protocol = this,
                RegKind = Drive.RegKind.System,
                RegArea = SystemWordArea,
                Comment =new Drive.RegAnnotation()
                {
                    Variable = SystemTag_DeviceId,
                    ViewType = Drive.RegViewType.String,
                    Annotation = "设备ID",
                    IsReadOnly = true,
                }
            };

            barcodeReg = new Drive.RegInfo()
            {
                RegName = SystemTag_Barcode,
                Protocol = this,
                RegKind = Drive.RegKind.System,
                RegArea = SystemWordArea,
                Comment = new Drive.RegAnnotation()
                {
                    Variable = SystemTag_Barcode,
                    ViewType = Drive.RegViewType.String,
                    Annotation = "条码",
                    IsReadOnly = true,
                }
            };

            // Pulse registers start at 0 so the modulo toggle in TickTimer_Elapsed has a defined
            // starting value.
            _100msPlusReg = new Drive.RegInfo()
            {
                RegName = SystemTag_100msPlus,
                Protocol = this,
                RegKind = Drive.RegKind.System,
                RegArea = SystemBitArea,
                Value = 0,
                Comment=new Drive.RegAnnotation()
                {
                    Variable = SystemTag_100msPlus,
                    Annotation = "100ms脉冲",
                    IsReadOnly = true,
                }
            };

            _1sPlusReg = new Drive.RegInfo()
            {
                RegName = SystemTag_1sPlus,
                Protocol = this,
                RegKind = Drive.RegKind.System,
                RegArea = SystemBitArea,
                Value = 0,
                Comment=new Drive.RegAnnotation()
                {
                    Variable = SystemTag_1sPlus,
                    Annotation = "1s钟脉冲",
                    IsReadOnly = true,
                }
            };

            _1minPlusReg = new Drive.RegInfo()
            {
                RegName = SystemTag_1minPlus,
                Protocol = this,
                RegKind = Drive.RegKind.System,
                RegArea = SystemBitArea,
                Value = 0,
                Comment=new Drive.RegAnnotation()
                {
                    Variable = SystemTag_1minPlus,
                    Annotation = "1分钟脉冲",
                    IsReadOnly = true,
                }
            };

            lastScanTimeReg = new Drive.RegInfo()
            {
                RegName = SystemTag_LastScanTime,
                Protocol = this,
                RegKind = Drive.RegKind.System,
                RegArea = SystemWordArea,
                Comment=new Drive.RegAnnotation()
                {
                    ViewType = Drive.RegViewType.String,
                    Variable = SystemTag_LastScanTime,
                    Annotation = "最后扫描",
                    IsReadOnly = true,
                }
            };

            // Keys match each register's RegName, so lookups by name in the indexer and by
            // SystemTag_ constant resolve to the same objects.
            _systemReg = new Dictionary<string, Drive.RegInfo>(){
                {
                    SystemTag_StartTime, startTimeReg
                },
                {
                    SystemTag_ConnectState, connectStateReg
                },
                {
                    SystemTag_ScanPeriod, scanPeriodReg
                },
                {
                    SystemTag_DeviceId, deviceIdReg
                }
                ,
                {
                    SystemTag_Barcode, barcodeReg
                },
                {
                    SystemTag_100msPlus, _100msPlusReg
                },
                {
                    SystemTag_1sPlus, _1sPlusReg
                },
                {
                    SystemTag_1minPlus, _1minPlusReg
                },
                {
                    SystemTag_LastScanTime, lastScanTimeReg
                }
            };
        }


        #endregion

        #region 属性
        /// <summary>
        /// Raises PropertyChanged only on an actual change.
        /// </summary>
        public string DeviceID
        {
            get
            {
                return _DeviceID;
            }
            set
            {
                if (value != _DeviceID)
                {
                    _DeviceID = value;
                    OnPropertyChanged(nameof(DeviceID));
                }
            }
        }
        /// <summary>
        /// Changing the address clears CmdBuffer because cached commands embed it. No
        /// PropertyChanged is raised for this property.
        /// </summary>
        public int DeviceAddress
        {            
            get
            {
                return _deviceAddress;
            }
            set
            {                 
                if (this._deviceAddress != value)
                {
                    this._deviceAddress = value;
                    //destAdd改变需要重新生成命令缓存
                    CmdBuffer.Clear();
                }
            }
        }
        /// <summary>
        /// 指定由哪个通讯组件进行通讯
        /// </summary>
        public SCADA.Comm.IComm Comm { get; protected set; }

        /// <summary>
        /// 设备描述
        /// </summary>
        public string DeviceDesc { get; set; }
        #endregion

        protected void OnPropertyChanged(string propertyName)
        {
            var args = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
        }
        /// <summary>
        /// The order matters: clear the run flag, release PauseLock so a paused thread can exit,
        /// stop the timers and Comm, wait up to 3 s for the scan thread, then unhook all register
        /// handlers and dispose PauseLock.
        /// </summary>
        public virtual void Dispose()
        {
            this.IsBeginScan = false;
            PauseLock.Set();
            tickTimer50?.Dispose();
            tickTimer500?.Dispose();
            tickTimer30s?.Dispose();
            this.Comm?.Dispose();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Join returns false after 3000 ms; the device then only logs a warning and continues
            // disposing.
            if (ScanThread != null && !ScanThread.Join(3000))
            {
                Log?.Warn("设备停止时,释放超时");
                sw.Stop();
            }
            if (this.ListenReg != null)
            {
                foreach (var reg in this.ListenReg.Values)
                {
                    reg.PropertyChanged -= this.RegInfo_PropertyChanged;
                }
            }
            if (this.MemonryReg != null)
            {
                foreach (var reg in this.MemonryReg.Values)
                {
                    reg.PropertyChanged -= this.RegInfo_PropertyChanged;
                }
            }

            foreach (var reg in this.SystemReg.Values)
            {
                reg.PropertyChanged -= this.RegInfo_PropertyChanged;
            }
            PauseLock?.Dispose();
        }

        /// <summary>
        /// 暂停扫描
        /// </summary>
        public void Pause()
        {
            // The Reset and Comm.Pause happen under a lock on Comm, so they run together with
            // respect to any other code locking that object. Without a Comm, only RunState changes
            // and the scan loop keeps running.
            if (this.Comm != null)
            {
                lock (this.Comm)
                {
                    PauseLock.Reset();
                    this.Comm.Pause();
                }
            }
            this.RunState = Drive.RunState.Pause;
        }

        /// <summary>
        /// Requires a non-null Comm. The Comm is resumed before the scan loop is released so the
        /// next pass talks to an active channel.
        /// </summary>
        public void Resume()
        {
            this.Comm.Resume();
            PauseLock.Set();
            this.RunState = Drive.RunState.Runing;
        }

        /// <summary>
        /// The old state is captured before assignment. The order is: event subscribers, then the
        /// Sys_ConnectState register, then PropertyChanged.
        /// </summary>
        public SCADA.Comm.ConnectStates ConnectState
        {
            get { return _ConnectState; }
            set
            {
                if (value != _ConnectState)
                {
                    var ev = new ConnectStateChangedEventArgs() { OldState = _ConnectState };
                    _ConnectState = value;
                    ev.ConnectState = _ConnectState;
                    ConnectStateChanged?.Invoke(this, ev);
                    // Unknown and UnConnect both map to 0, so the register distinguishes only
                    // connected from not connected.
                    SystemReg[SystemTag_ConnectState].Value = (value == SCADA.Comm.ConnectStates.Connected ? 1 : 0);
                    OnPropertyChanged(nameof(ConnectState));
                }
            }
        }

        /// <summary>
        /// 通过寄存器名称获取类型
        /// </summary>
        /// <param name="regName"></param>
        /// <returns></returns>
        public virtual RegArea GetRegArea(string regName)
        {
            // Base returns null. GetRegistersByRangeName and WriteBit dereference the result, so
            // subclasses that use them must override this.
            return null;
        }

        /// <summary>
        /// Tries up to retry times and sleeps retryInterval after each failure, including the last.
        /// With the defaults, three failures take about 300 ms before returning false. A retry of 0
        /// or less returns false without any attempt.
        /// </summary>
        public Task<ExecuteResult<bool>> WriteRegWithRetry(string regName, int[] @params, int retry = 3, int retryInterval = 100)
        {
            return Task.Factory.StartNew(() =>
            {
                int retryConut = 0;
                while (retryConut < retry)
                {
                    if (WriteReg(regName, @params))
                    {
                        return new ExecuteResult<bool>(true);
                    }
                    else
                    {
                        retryConut += 1;
                        string logmsg = $"{this.GetType()}({this.Comm?.CommInfo})" +
                            $",在写入{regName}时, 第 {retryConut} 次写入失败, {retryInterval}ms 后重试";
                        ScadaExtersion.PrintTraceLine(logmsg);
                        Log?.Info(logmsg);
                        Thread.Sleep(retryInterval);
                    }
                }
                return new ExecuteResult<bool>(false);
            });
        }

        public Task<ExecuteResult<bool>> AsyncWriteReg(string regName, params int[] @params)
        {
            // Runs the synchronous write on a thread-pool task without retry.
            return Task.Factory.StartNew(() =>
            {
                return WriteReg(regName, @params);
            });
        }

        /// <summary>
        /// 写入字符串数据、写入规则：写入会被对齐到2字节
        /// </summary>
        /// <param name="regName"></param>
        /// <param name="encoding"></param>
        /// <param name="objs"></param>
        public virtual ExecuteResult<bool> WriteObject(string regName, Encoding encoding, params object[] objs)
        {
            // Resolves the range to registers, rejects bit areas, and encodes the objects with
            // GetWriteByte starting at the first register. The whole word list is then written at
            // regName; an unresolvable name returns a failed result instead of throwing.
            var regs = this.GetRegisters(regName);
            if (regs.Count > 0)
            {
                var reg = regs.FirstOrDefault();
                if (reg.Value.RegArea.AddressWidth == AddressWidth.AddressLayoutBit)
                {
                    throw new Exception(regName + " 是位寄存器不支持字符串写入");
                }
                var first = regs.FirstOrDefault();
                var regValues = GetWriteByte(first.Value, encoding, objs);                
                return WriteReg(regName, regValues.ToArray());
            }
            else
            {
                return new ExecuteResult<bool> { IsSucceed = false, ErrorMessage = regName + " 寄存器地址格式不正确" };
            }
        }
        /// <summary>
        /// Encodes objects into register words; the base returns an empty list, which WriteObject
        /// would then send as an empty write.
        /// </summary>
        public virtual List<int> GetWriteByte(RegInfo firstReg, Encoding encoding, object[] objs)
        {
            return new List<int>();
        }
        /// <summary>
        /// String variant used by WriteMulReg, producing objects rather than words; the base
        /// returns an empty list.
        /// </summary>
        public virtual List<object> GetWriteByte(RegInfo reg, Encoding encoding, string value)
        {
            return new List<object>();
        }

        /// <summary>
        /// Results are cached per exact input string in RegPackageBuffer and returned by reference,
        /// so callers that mutate the dictionary change the cached entry. Each separated group is
        /// expanded, and a name appearing in several groups keeps its first instance.
        /// </summary>
        public virtual Dictionary<string, RegInfo> GetRegisters(string regNameRange)
        {
            if (string.IsNullOrEmpty(regNameRange))
            {
                return new Dictionary<string, RegInfo>();
            }
            if (RegPackageBuffer.TryGetValue(regNameRange, out var re))
            {
                return re;
            }
            else
            {
                Dictionary<string, RegInfo> regs = new Dictionary<string, RegInfo>();
                foreach (var item in RegGroupSplit(regNameRange).Select(t => t?.Trim()))
                {
                    foreach (var regInfo in GetRegistersByRangeName(item))
                    {
                        if (!regs.ContainsKey(regInfo.Key))
                        {
                            regs.Add(regInfo.Key, regInfo.Value);
                        }
                    }
                }
                RegPackageBuffer.TryAdd(regNameRange, regs);
                return regs;
            }
        }
        /// <summary>
        /// 变量名称格式化
        /// </summary>
        /// <param name="regArea"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        protected virtual string RegNameFormat(RegArea regArea, int address)
        {
            // Default key for a generated register: the address rendered in its area's format by
            // TagExtersion.IntToAddr.
            return TagExtersion.IntToAddr(address, regArea);
        }
        /// <summary>
        /// Parses the area from the upper-cased name and the range using that area's address type.
        /// It then creates a new RegInfo for each address from Min to Max inclusive; Min 100 and
        /// Max 103 give four registers. These are fresh objects, not the ones held in ListenReg.
        /// </summary>
        internal virtual Dictionary<string, RegInfo> GetRegistersByRangeName(string regNameRange)
        {
            if (string.IsNullOrEmpty(regNameRange))
            {
                return new Dictionary<string, RegInfo>();
            }
            Dictionary<string, RegInfo> regs = new Dictionary<string, RegInfo>();
            var areaName = this.AreaParse(regNameRange.ToUpper());
            var regArea = GetRegArea(areaName);
            var regRange = GetRegRange(regNameRange, regArea.AddressType);
            for (int i = 0; i < (regRange.Max - regRange.Min + 1); i++)
            {
                string regName = RegNameFormat(regArea, regRange.Min + i);
                regs.Add(regName, new RegInfo(this, regName, regArea, regRange.Min + i));
            }
            return regs;
        }

        internal virtual RegRange GetRegRange(string regNameRange, AddressType addressType = AddressType.DEC)
        {
            return TagExtersion.RangeParse(regNameRange, addressType);
        }

        internal virtual string AreaParse(string regNameRange)
        {
            return TagExtersion.AreaParse(regNameRange.Trim());
        }

        public virtual ExecuteResult<bool> ResetBit(string regName)
        {
            // Writes 0 straight through WriteReg, without WriteBit's word read-modify-write path.
            return WriteReg(regName, 0);
        }
        public virtual Task<ExecuteResult<bool>> AsyncResetBit(string regName)
        {
            return Task.Factory.StartNew(() =>
            {
                return ResetBit(regName);
            });
        }
        /// <summary>
        /// Same retry pattern as WriteRegWithRetry, but each attempt calls ResetBit and only trace
        /// output is produced on failure.
        /// </summary>
        public Task<ExecuteResult<bool>> ResetBitWithRetry(string regName, int retry = 3, int retryInterval = 100)
        {
            return Task.Factory.StartNew(() =>
            {
                int retryConut = 0;
                while (retryConut < retry)
                {
                    var result = ResetBit(regName);
                    if (result)
                    {
                        {
                            return new ExecuteResult<bool>(true);
                        }
                    }
                    else
                    {
                        retryConut += 1;
                        ScadaExtersion.PrintTraceLine($"{this.GetType()}({this.Comm?.CommInfo}) 在复位{regName}时,第 {retryConut} 次写入失败, {retryInterval}ms 后重试");
                        Thread.Sleep(retryInterval);
                    }
                }
                return new ExecuteResult<bool>(false) { ErrorMessage = regName + " 复位连续3次执行失败" };
            });
        }

        public virtual ExecuteResult<bool> SetBit(string regName)
        {
            // Goes through WriteBit, so a bit inside a word register is set by reading and
            // rewriting the whole word.
            return WriteBit(regName, true);
        }
        public virtual Task<ExecuteResult<bool>> AsyncSetBit(string regName)
        {
            return Task.Factory.StartNew(() =>
            {
                return WriteBit(regName, true);
            });
        }
        /// <summary>
        /// Same retry pattern as ResetBitWithRetry, using SetBit for each attempt.
        /// </summary>
        public Task<ExecuteResult<bool>> SetBitWithRetry(string regName, int retry = 3, int retryInterval = 100)
        {
            return Task.Factory.StartNew(() =>
            {
                int retryConut = 0;
                while (retryConut < retry)
                {
                    var result = SetBit(regName);
                    if (result)
                    {
                        {
                            return new ExecuteResult<bool>(true);
                        }
                    }
                    else
                    {
                        retryConut += 1;
                        ScadaExtersion.PrintTraceLine($"{this.GetType()}({this.Comm?.CommInfo}) 在置位{regName}时,第 {retryConut} 次写入失败, {retryInterval}ms 后重试");
                        Thread.Sleep(retryInterval);
                    }
                }
                return new ExecuteResult<bool>(false) { ErrorMessage = regName + " 置位连续3次执行失败" };
            });
        }
        public virtual Dictionary<string, RegInfo> ReadNReg(string regName, int length = 1)
        {
            // Base returns null, which ReadReg turns into a failed result.
            return null;
        }

        public ExecuteResult<int?> ReadReg(string regName)
        {
            // Three outcomes: the value when the reply contains regName as an exact key; a failure
            // listing the returned keys when the reply is non-empty but lacks it; and a failure
            // when the reply is null or empty.
            var returnValue = ReadNReg(regName, 1);
            if (returnValue != null && returnValue.ContainsKey(regName))
            {
                return returnValue[regName].Value;
            }
            else if (returnValue != null && returnValue.Count > 0)
            {
                return new ExecuteResult<int?>()
                {
                    IsSucceed = false,
                    ErrorMessage = "读取" + regName + "时设备返回的数据中没有找到 " + regName + ",返回的寄存器是 " + string.Join(",", returnValue.Keys)
                };
            }
            else
            {
                return new ExecuteResult<int?>()
                {
                    IsSucceed = false,
                    ErrorMessage = "读取时设备返回来的数据为null"
                };
            }
        }

        public virtual Dictionary<string, RegInfo> ReadMulReg(params string[] regNames)
        {
            // Base returns null; subclasses implement multi-register reads.
            return null;
        }

        /// <summary>
        /// Each name is resolved in this order: ListenReg, then UserDefinedReg, then an annotation
        /// keyed by RegName, then an annotation whose Variable matches, and finally the upper-cased
        /// name. Values are encoded with each register's own encoding, and the combined batch is
        /// passed to the object overload.
        /// </summary>
        public virtual bool WriteMulReg(Dictionary<string, string> values, Encoding encoding = null)
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }
            Dictionary<RegInfo, List<object>> val = new Dictionary<RegInfo, List<object>>();
            foreach (var item in values)
            {
                if (!this.ListenReg.TryGetValue(item.Key, out var regInfo))
                {
                    if (!this.UserDefinedReg.TryGetValue(item.Key, out regInfo))
                    {
                        string upperName = item.Key.ToUpper();
                        string varname;
                        if (RegAnnotations.TryGetValue(item.Key, out var annontation))
                        {
                            varname = annontation.RegName;
                        }
                        else
                        {
                            var regAnonnation = RegAnnotations.Values.FirstOrDefault(t => t.Variable == item.Key);
                            if (regAnonnation != null)
                            {
                                varname = regAnonnation.RegName;
                            }
                            else
                            {
                                varname = upperName;
                            }
                        }
                        regInfo = this.GetRegisters(varname).FirstOrDefault().Value;
                    }
                }
                // In simulated mode the value goes straight into the register object, and no
                // device write happens for any entry.
                if (this.Simulated)
                {
                    regInfo.WriteReg(item.Value);
                }
                else
                {
                    val[regInfo] = GetWriteByte(regInfo, regInfo.GetEncoding(), item.Value);
                }
            }
            if (this.Simulated)
            {
                return true;
            }
            return WriteMulReg(val.ToDictionary(t => t.Key.RegName, t => t.Value.ToArray()), encoding);
        }
        /// <summary>
        /// Resolves each name through the annotations, sorts the registers by address and encodes
        /// each value into words. It then merges runs of adjacent addresses within one area into
        /// single WriteReg calls.
        /// </summary>
        public virtual bool WriteMulReg(Dictionary<string, object[]> values, Encoding encoding = null)
        {
            Dictionary<RegInfo, object[]> val = new Dictionary<RegInfo, object[]>();
            foreach (var item in values)
            {
                string upperName = item.Key.ToUpper();
                string varname;
                var regAnonnation = RegAnnotations.Values.FirstOrDefault(t => t.Variable == item.Key || t.RegName == item.Key);
                varname = regAnonnation?.RegName ?? upperName;
                var regInfo = this.GetRegisters(varname).FirstOrDefault().Value;
                val[regInfo] = item.Value;
            }
            // Sorting by address is required for the merge below to detect adjacent blocks.
            val = val.OrderBy(t => t.Key.Address).ToDictionary(t => t.Key, t => t.Value);
            Dictionary<RegInfo, List<int>> reg = new Dictionary<RegInfo, List<int>>();
            foreach (var item in val)
            {
                reg[item.Key] = this.GetWriteByte(item.Key, encoding ?? Encoding.UTF8, item.Value);
            }
            //合并连续寄存器
            foreach (var group in reg.GroupBy(t => t.Key.RegArea.AreaName))
            {
                var byteCounts = group.Select(t => t).OrderBy(t => t.Key.Address).ToList();
                if (byteCounts.Count == 1)
                {
                    reg[byteCounts[0].Key] = byteCounts[0].Value;
                    continue;
                }
                if (byteCounts.Count > 1)
                {
                    var current = byteCounts[0];
                    for (int i = 1; i < byteCounts.Count; i++)
                    {
                        var item = byteCounts[i];
                        if (current.Key.Address + current.Value.Count == item.Key.Address)
                        {
                            current.Value.AddRange(item.Value);
                            reg.Remove(item.Key);
                        }
                        else
                        {
                            current = byteCounts[i];
                        }
                    }
                }
            }
            // Counts failed writes; every block is attempted even after a failure, and true is
            // returned only when none failed.
            var writeCount = 0;
            foreach (var buff in reg)
            {
                var ret = WriteReg(buff.Key.RegName, buff.Value.ToArray());
                if (!ret.IsSucceed || !ret.ReturnValue)
                {
                    writeCount += 1;
                }
            }
            return writeCount == 0;
        }

        protected virtual ExecuteResult<bool> WriteBit(string regName, bool value)
        {
            // A MixHex area denotes a bit inside a word register. The bit is changed by reading
            // the word, setting or clearing the bit, and writing the word back; other areas are
            // written directly with 1 or 0.
            var regArea = GetRegArea(regName);
            //只有一种情况,地址字符为16进制数且要写入单个隐射位寄存器
            if (regArea.AddressType == AddressType.MixHex)
            {
                //写入映射区域位地址
                var mitsubishiReg = Drive.Mitsubishi.MitsubishiExtersions.DataRegBitRangeParse(regName, regArea.ParentRegArea.AddressType);
                // Strips a dot and hex-digit suffix to get the containing word, so "R10.F" becomes
                // "R10".
                string readRegName = Regex.Replace(regName, @"\.[A-Fa-f0-9]{1,}", "");
                int? err = ReadReg(readRegName);
                if (!err.HasValue)
                {
                    return false;
                }

                // The bit index is taken modulo 16 within the word; an index of 18 becomes bit 2.
                var v = value
                    ? BitHelper.SetBit(err.Value, mitsubishiReg.Min % 16)
                    : BitHelper.ReSetBit(err.Value, mitsubishiReg.Min % 16);
                return WriteReg(readRegName, v);
            }
            else
            {
                return WriteReg(regName, value ? 1 : 0);
            }
        }
        /// <summary>
        /// 运行状态
        /// </summary>
        public Drive.RunState RunState { get; protected set; }

        /// <summary>
        /// 扫描周期(ms)
        /// </summary>
        public int ScanPeriod
        {
            // Set by the scan loop after each pass and notified only on change.
            get
            {
                return _ScanPeriod;
            }
            protected set
            {
                if (value != _ScanPeriod)
                {
                    _ScanPeriod = value;
                    OnPropertyChanged(nameof(ScanPeriod));
                }
            }
        }

        /// <summary>
        /// 设备扫描轮寻时间间隔时间(ms)
        /// </summary>
        public int PollRate
        {
            // The setter raises values below 5 to 10, so 0 becomes 10 while 5 is kept. The scan
            // loop reads this before every wait, so changes apply from the next wait.
            get
            {
                return _PollRate;
            }
            protected set
            {
                if (value != _PollRate)
                {
                    _PollRate = value;
                    if (_PollRate < 5)
                    {
                        _PollRate = 10;
                    }
                    OnPropertyChanged(nameof(PollRate));
                }
            }
        }
        /// <summary>
        /// Annotations are keyed by RegName, with later entries overwriting earlier ones, and
        /// entries without a RegName are skipped. A register already in ListenReg gets the new
        /// annotation as its Comment.
        /// </summary>
        public virtual void SetRegAnnotation(IEnumerable<RegAnnotation> regAnnotations)
        {
            if (regAnnotations != null)
            {
                foreach (var n in regAnnotations)
                {
                    if (!string.IsNullOrEmpty(n.RegName))
                    {
                        this.RegAnnotations[n.RegName] = n;
                        if (this.ListenReg.TryGetValue(n.RegName, out var reg))
                        {
                            reg.Comment = n;
                        }
                    }
                }
            }
        }

        protected string[] RegGroupSplit(string regNames)
        {
            // Runs of commas, vertical bars, full-width commas, semicolons and full-width
            // semicolons become one ";", and outer separators are trimmed. For example, "A,,B；C;"
            // splits into A, B and C.
            regNames = Regex.Replace(regNames, @"[,|，|;|；]{1,}", ";").Trim(';');
            var regNamesGroup = Regex.Split(regNames, ";");
            return regNamesGroup;
        }

        protected void PrintDebug(string msg)
        {
            System.Diagnostics.Debug.WriteLine(msg);
        }

        /// <summary>
        /// Lookup precedence is ListenReg, then UserDefinedReg, then MemonryReg, then SystemReg; a
        /// missing key returns null instead of throwing.
        /// </summary>
        public RegInfo this[string key]
        {
            get
            {
                if (this.ListenReg.TryGetValue(key, out var data))
                {
                    return data;
                }
                if (this.UserDefinedReg.TryGetValue(key, out data))
                {
                    return data;
                }
                if (this.MemonryReg.TryGetValue(key, out data))
                {
                    return data;
                }
                if (this.SystemReg.TryGetValue(key, out data))
                {
                    return data;
                }
                return null;
            }
        }
        /// <summary>
        /// 热加载配置扫描配置
        /// </summary>
        public void HotLoadConfig(List<string> regNames)
        {
            // Reruns the pre-scan registration and handler wiring without touching the scan
            // thread; repeated calls do not stack handlers.
            this.OnBeforeScan(regNames);
            this.RegReadingRegister();
        }
        /// <summary>
        /// 热加载配置扫描配置
        /// </summary>
        public void HotLoadConfig(string regNames)
        {
            // Splits the text with the same helper that BeginListen uses before delegating.
            this.HotLoadConfig(SCADA.Drive.TagExtersion.SplitRegNames(regNames));
        }
        public void UpdateComm(Comm.IComm comm)
        {
            // Replaces only the reference: the previous Comm is not disposed, and the current
            // Simulated flag is not copied onto the new one.
            this.Comm = comm;
        }
        /// <summary>
        /// 热加载配设置扫描速度
        /// </summary>
        public void UpdatePollRate(int pollRate)
        {
            // Goes through the PollRate setter, so the same minimum clamp applies.
            this.PollRate = pollRate;
        }
    }
}
