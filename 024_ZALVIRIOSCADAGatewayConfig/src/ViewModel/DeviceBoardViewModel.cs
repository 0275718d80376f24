/*
 * Keeps a live, filterable board of the devices on several gateways. The constructor starts a
 * thread that polls each running gateway every 3 seconds for its device status records. Each
 * device is stored in a shared dictionary keyed by gateway IP plus device path, and devices of
 * gateways that are not running are dropped. After each pass it switches to the WPF dispatcher: if
 * devices were added or removed it rebuilds the filtered child list through ExcuteFilter,
 * otherwise it only redraws the two pie charts. Start, Stop and Restart send remote commands to
 * one gateway, and Dispose stops the polling and releases the collections.
 */
using LiveCharts;
using LiveCharts.Wpf;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    /// <summary>
    /// 设备看板的ViewModel
    /// </summary>
    public class DeviceBoardViewModel: CustomDataGridViewModel
    {
        #region 私有字段
        /// <summary>
        /// 依赖的网关列表
        /// </summary>
        private List<GatewayViewModel> _gatewayViewModels { get; set; }
        /// <summary>
        /// 设备状态字典[设备的关键字:ViewModel]
        /// </summary>
        private Dictionary<string, DeviceStatusItemViewModel> _dicDevices { get; set; } = new Dictionary<string, DeviceStatusItemViewModel>();
        /// <summary>
        /// 设备状态字典的同步锁
        /// </summary>
        private readonly object _devicesLock = new object();
        /// <summary>
        /// DeivceStatus字典
        /// </summary>
        private Dictionary<byte, string> _dicDeviceStatus_IntStr = ZALVIRIO.SCADA.Helper.EnumHelper.ConvertEnumToDictionary<DeviceStatus, byte, string>(null);
        /// <summary>
        /// ChannelStatus字典
        /// </summary>
        private Dictionary<byte, string> _dicChannelStatus_IntStr = ZALVIRIO.SCADA.Helper.EnumHelper.ConvertEnumToDictionary<ChannelStatus, byte, string>(null);
        /// <summary>
        /// 扫描　
        /// </summary>
        private bool _canScan { get; set; }
        /// <summary>
        /// 监视线程
        /// </summary>
        private System.Threading.Thread _thread { get; set; }
        #endregion

        #region 构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="gatewayViewModels">依赖的网关列表</param>
        public DeviceBoardViewModel(List<GatewayViewModel> gatewayViewModels)
        {
            this.HiddenToolPanel = true;
            // With a null or empty gateway list nothing is filled and no thread starts, so the
            // board stays empty and the filter texts stay null.
            if (gatewayViewModels != null && gatewayViewModels.Count > 0)
            {
                // The option lists are filled first, then every filter text defaults to "All",
                // which Filter (with enableAll) and Filter_DeviceStatus treat as no restriction.
                this.InitDic();//初始化DeviceStatus字典
                this.DeviceStatusText = All_Str;
                this.DeviceTypeText = All_Str;
                this.ChannelStatusText = All_Str;
                _gatewayViewModels = gatewayViewModels;
                // This must be true before the thread starts, because Scan's loop ends as soon as
                // it reads false.
                _canScan = true;
                // Scan runs on its own thread until Dispose clears _canScan, or until it finds the
                // gateway list null or empty.
                _thread = new System.Threading.Thread(this.Scan);
                _thread.Start();//开启线程监视
            }
        }

        /// <summary>
        /// 初始化字典数据
        /// </summary>
        private void InitDic()
        {
            // These four keys are the exact strings Filter_DeviceStatus switches on; key and value
            // are the same text.
            this.DeviceStatusDic.Add(All_Str, All_Str);
            this.DeviceStatusDic.Add(Disable_Str, Disable_Str);
            this.DeviceStatusDic.Add(Running_Str, Running_Str);
            this.DeviceStatusDic.Add(Error_Str, Error_Str);
            // Device types start with only "All"; Scan adds each new non-empty type as devices
            // appear.
            this.DeviceTypeDic.Add(All_Str, All_Str);
            this.ChannelStatusDic.Add(All_Str, All_Str);
            // The dictionary already holding "All" is passed in, and the helper's return value
            // replaces the property.
            this.ChannelStatusDic = ZALVIRIO.SCADA.Helper.EnumHelper.ConvertEnumToDictionary<ChannelStatus, string, string>(this.ChannelStatusDic);
        }
        #endregion

        #region 外部方法      
        /// <summary>
        /// Sends "StopDevice" with the device name to the gateway's channel. Returns false for an
        /// empty name, a null gateway or a null reply; otherwise returns the reply's IsSuccess.
        /// </summary>
        internal bool Stop(GatewayViewModel gatewayViewModel, string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName) || gatewayViewModel == null)
            {
                return false;
            }
            InvokeMessage invokeMessage = gatewayViewModel.Channel.ExecRemoteMethod<InvokeMessage>("StopDevice", new object[] { deviceName }, null, 5000);
            if (invokeMessage == null)
            {
                return false;
            }
            return invokeMessage.IsSuccess;
        }

        /// <summary>
        /// Same pattern as Stop, using the remote "StartDevice" call.
        /// </summary>
        internal bool Start(GatewayViewModel gatewayViewModel, string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName) || gatewayViewModel == null)
            {
                return false;
            }
            InvokeMessage invokeMessage = gatewayViewModel.Channel.ExecRemoteMethod<InvokeMessage>("StartDevice", new object[] { deviceName }, null, 5000);
            if (invokeMessage == null)
            {
                return false;
            }
            return invokeMessage.IsSuccess;
        }
        #endregion

        #region 监视方法
        /// <summary>
        /// 监视
        /// </summary>
        private void Scan()
        {
            // Each pass is wrapped in try/catch, so a failing pass is logged and the loop goes on
            // after the sleep.
            while (_canScan)
            {
                try
                {
                    // Once Dispose has nulled the gateway list, or the list is empty, this return
                    // ends the thread, not just the pass.
                    if (_gatewayViewModels == null || _gatewayViewModels.Count <= 0)
                    {
                        PieVisibility = Visibility.Collapsed;
                        return;
                    }
                    // Decides after the loop whether to rebuild the filtered list or only refresh
                    // the pies.
                    bool hasAddOrRemoveDevice = false;
                    foreach (GatewayViewModel gatewayViewModel in _gatewayViewModels)
                    {
                        // Checking inside the gateway loop lets Dispose stop a pass between
                        // gateways, without waiting for every remaining remote call.
                        if (_canScan == false)
                        {
                            return;
                        }
                        // A gateway not in Running status loses all its devices from the board.
                        // The flag is set even if it had none, so each pass with an offline
                        // gateway leads to a full ExcuteFilter rebuild.
                        if (gatewayViewModel.WorkStatus != WorkStatus.Running)
                        {
                            this.RemoveOfflineGateWayDevices(gatewayViewModel.Channel.IP);
                            hasAddOrRemoveDevice = true;
                        }
                        else
                        {
                            // A null or empty reply leaves that gateway's existing entries in
                            // place with their last values.
                            List<DeviceStatusInfo> deviceStatusInfos = gatewayViewModel.Channel.ExecRemoteMethod<List<DeviceStatusInfo>>("GetAllDevicesStatuInfo", null, null, 5000);
                            if (deviceStatusInfos != null && deviceStatusInfos.Count > 0)
                            {
                                foreach (DeviceStatusInfo deviceStatusInfo in deviceStatusInfos)
                                {
                                    string ip = gatewayViewModel.Channel.IP;
                                    // Device path P on gateway IP A gives the key "A:P", so the
                                    // same path on two gateways makes two separate entries.
                                    string deviceKey = ip + ":" + deviceStatusInfo.DevicePath;
                                    if (_dicDevices.ContainsKey(deviceKey) == false)//不包含 则添加
                                    {
                                        hasAddOrRemoveDevice = true;
                                        // The item is bound to its gateway and subscribed to
                                        // EnableEvent, so toggling it from the board raises this
                                        // class's StartDeviceEvent.
                                        DeviceStatusItemViewModel deviceStatusItemViewModel = new DeviceStatusItemViewModel(gatewayViewModel) { EboxIP = ip, GatewayName = gatewayViewModel.Name };
                                        deviceStatusItemViewModel.EnableEvent += DeviceStatusItem_EnableEvent;
                                        // Writes are made under _devicesLock so ExcuteFilter's
                                        // snapshot on the UI thread does not run in the middle of
                                        // an add.
                                        lock (_devicesLock) { _dicDevices.Add(deviceKey, deviceStatusItemViewModel); }

                                        // Add on the same instance does not go through the setter,
                                        // so the change notification for the type list is raised
                                        // by hand.
                                        if (string.IsNullOrEmpty(deviceStatusInfo.DeviceType) == false && this.DeviceTypeDic.ContainsKey(deviceStatusInfo.DeviceType) == false)//添加DeviceType筛选内容
                                        {
                                            this.DeviceTypeDic.Add(deviceStatusInfo.DeviceType, deviceStatusInfo.DeviceType);
                                            OnPropertyChanged("DeviceTypeDic");
                                        }
                                    }
                                    // These fields are refreshed on every pass for new and
                                    // existing devices alike. A changed value alone does not set
                                    // the flag, so it shows up in the pie counts but does not
                                    // re-run the filters.
                                    _dicDevices[deviceKey].DeviceName = deviceStatusInfo.DevicePath;
                                    _dicDevices[deviceKey].Enable = deviceStatusInfo.Enable;
                                    _dicDevices[deviceKey].DeviceType = deviceStatusInfo.DeviceType;
                                    // Byte codes are turned into text through the lookup tables
                                    // built at construction. A code that is not in a table throws,
                                    // and the outer catch logs it, which abandons the rest of that
                                    // pass.
                                    _dicDevices[deviceKey].DeviceStatus = _dicDeviceStatus_IntStr[deviceStatusInfo.DeviceStatus];
                                    _dicDevices[deviceKey].ChannelStatus = _dicChannelStatus_IntStr[deviceStatusInfo.ChannelStatus];
                                    _dicDevices[deviceKey].ChannelInfo = deviceStatusInfo.ChannelInfo;
                                    _dicDevices[deviceKey].IOTagCount = deviceStatusInfo.TagCount;
                                    _dicDevices[deviceKey].DeviceInfo = deviceStatusInfo.DeviceInfo;
                                    _dicDevices[deviceKey].Description = deviceStatusInfo.Description;
                                }
                            }
                        }
                    }
                    // Invoke blocks the scan thread until the UI-thread work is done, so a pass
                    // never overlaps the previous one's UI update.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // ExcuteFilter also refreshes the pies in its finally block, so both
                        // branches end with up-to-date charts. Once _canScan is false, only the
                        // pie refresh runs.
                        if (_canScan & hasAddOrRemoveDevice)
                        {
                            this.ExcuteFilter();//刷新显示数据
                        }
                        else
                        {
                            this.RefleshPieChart();//刷新饼图
                        }
                    });
                }
                catch (System.Threading.ThreadAbortException)
                {

                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
                // The sleep follows every pass, including failed ones, so the real interval is 3
                // seconds plus the time spent on remote calls.
                System.Threading.Thread.Sleep(3000);
            }
        }

        #endregion
        #region 事件定义
        /// <summary>
        /// Declared with new, so it hides a base member of the same name; only subscribers of this
        /// declaration receive forwarded item events.
        /// </summary>
        public new event EventHandler<StartEventArgs> StartDeviceEvent;
        /// <summary>
        /// 通过设备看板控制设备的启动和关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceStatusItem_EnableEvent(object sender, StartEventArgs e)
        {
            // The sender passed on is the DeviceStatusItemViewModel that raised EnableEvent, not
            // this board.
            StartDeviceEvent?.Invoke(sender, e);
        }
        #endregion
        #region 过滤相关
        /// <summary>
        /// Matches entries by trimmed gateway IP and copies them into a list first, so removing
        /// them does not change the dictionary while it is being enumerated. Each handler is
        /// detached so a removed item no longer forwards events.
        /// </summary>
        private void RemoveOfflineGateWayDevices(string ip)
        {
            if (string.IsNullOrEmpty(ip))
            {
                return;
            }
            var devices = _dicDevices.Where(t => t.Value.EboxIP.Trim() == ip.Trim()).ToList();
            if (devices == null || devices.Count <= 0)
            {
                return;
            }
            foreach (var device in devices)
            {
                device.Value.EnableEvent -= this.DeviceStatusItem_EnableEvent;
                lock (_devicesLock) { _dicDevices.Remove(device.Key); }
            }
        }
        #region 属性相关
        /// <summary>
        /// 设备状态字典
        /// </summary>
        public Dictionary<string, string> DeviceStatusDic { get { return _deviceStatusDic; } set { if (_deviceStatusDic != value) { _deviceStatusDic = value; OnPropertyChanged("DeviceStatusDic"); } } }
        private Dictionary<string, string> _deviceStatusDic = new Dictionary<string, string>();
        /// <summary>
        /// 设备状态Text
        /// </summary>
        public string DeviceStatusText { get { return _deviceStatusText; } set { if (_deviceStatusText != value) { _deviceStatusText = value; OnPropertyChanged("DeviceStatusText"); } } }
        private string _deviceStatusText;
        /// <summary>
        /// A filter text equal to this value turns off that filter.
        /// </summary>
        private const string All_Str = "All";//全部 的字符串
        private const string Disable_Str = "Disable";//设备禁用 的字符串
        private const string Running_Str = "Running";//设备没有禁用　并且　通道连接 的字符串
        private const string Error_Str = "Error";//设备没有禁用　并且　(设备未初始化好或通道异常) 的字符串
        /// <summary>
        /// 设备类型字典
        /// </summary>
        public Dictionary<string, string> DeviceTypeDic { get { return _deviceTypeDic; } set { if (_deviceTypeDic != value) { _deviceTypeDic = value; OnPropertyChanged("DeviceTypeDic"); } } }
        private Dictionary<string, string> _deviceTypeDic = new Dictionary<string, string>();
        /// <summary>
        /// 设备类型Text
        /// </summary>
        public string DeviceTypeText { get { return _deviceTypeText; } set { if (_deviceTypeText != value) { _deviceTypeText = value; OnPropertyChanged("DeviceTypeText"); } } }
        private string _deviceTypeText;
        /// <summary>
        /// 通道状态字典
        /// </summary>
        public Dictionary<string, string> ChannelStatusDic { get { return _channelStatusDic; } set { if (_channelStatusDic != value) { _channelStatusDic = value; OnPropertyChanged("ChannelStatusDic"); } } }
        private Dictionary<string, string> _channelStatusDic = new Dictionary<string, string>();
        /// <summary>
        /// 通道状态Text
        /// </summary>
        public string ChannelStatusText { get { return _channelStatusText; } set { if (_channelStatusText != value) { _channelStatusText = value; OnPropertyChanged("ChannelStatusText"); } } }
        private string _channelStatusText;
        /// <summary>
        /// 设备名称Text
        /// </summary>
        public string DeviceName { get { return _deviceName; } set { if (_deviceName != value) { _deviceName = value; OnPropertyChanged("DeviceName"); } } }
        private string _deviceName;
        /// <summary>
        /// 通道信息Text
        /// </summary>
        public string ChannelInfo { get { return _channelInfo; } set { if (_channelInfo != value) { _channelInfo = value; OnPropertyChanged("ChannelInfo"); } } }
        private string _channelInfo;
        #endregion

        /// <summary>
        /// Clears the children first, then adds back whatever passes the filters. Because of the
        /// finally block, the pies are refreshed even when the dictionary is empty or filtering
        /// throws, and an empty board hides them.
        /// </summary>
        public void ExcuteFilter()
        {
            try
            {
                this.ClearChilds();
                if (_dicDevices == null || _dicDevices.Count <= 0)
                {
                    return;
                }
                List<DeviceStatusItemViewModel> tempDevices;
                lock (_devicesLock)
                {
                    // Only the snapshot is taken under the lock; filtering then runs on the copy.
                    tempDevices = _dicDevices.Select(d => d.Value).ToList();
                }
                // Each filter narrows the previous result. The name filter is a substring match
                // with no "All" bypass, the status filter is an exact match, type and channel
                // status allow "All", and the last filter matches channel or device info text.
                tempDevices = this.Filter(tempDevices, this.DeviceName, "DeviceName");
                tempDevices = this.Filter_DeviceStatus(tempDevices, this.DeviceStatusText);
                // enableAll is true here because these texts default to "All". DeviceName does not
                // pass it, so a name text of "all" filters by substring like any other.
                tempDevices = this.Filter(tempDevices, this.DeviceTypeText, "DeviceType", true);
                tempDevices = this.Filter(tempDevices, this.ChannelStatusText, "ChannelStatus", true);
                tempDevices = this.Filter_ChannelInfoOrDeviceInfo(tempDevices, this.ChannelInfo);
                if (tempDevices != null && tempDevices.Count > 0)
                {
                    foreach (DeviceStatusItemViewModel device in tempDevices)
                    {
                        this.AddChild(device);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this.RefleshPieChart();//刷新饼图
            }
        }

        /// <summary>
        /// 按查询条件过滤
        /// </summary>
        /// <param name="sources">过滤源</param>
        /// <param name="filterValue">过滤条件</param>
        /// <param name="filterProperty">过滤属性名称</param>
        /// <param name="enableAll">是否开启全部匹配</param>
        private List<DeviceStatusItemViewModel> Filter(List<DeviceStatusItemViewModel> sources, string filterValue, string filterProperty, bool enableAll = false)
        {
            // Matching is case-insensitive and by substring on the property read by name. For
            // example, "ser" keeps a device whose DeviceType is "Serial" and drops one whose
            // DeviceType is "Tcp".
            if (sources == null || sources.Count <= 0)
            {
                return sources;
            }
            if (string.IsNullOrEmpty(filterValue) || string.IsNullOrEmpty(filterValue.Trim()))
            {
                return sources;
            }
            filterValue = filterValue.ToLower();
            // The comparison is made after lowering, so "ALL" or "all" also turns the filter off.
            if (enableAll && filterValue == All_Str.ToLower())
            {
                return sources;
            }
            // A property that is null, or whose text is null, never matches.
            return sources.Where(t => t.GetPropertyValue(filterProperty)?.ToString()?.ToLower()?.Contains(filterValue) == true).ToList();//包含
        }

        /// <summary>
        /// 过滤设备状态 设备状态为 已禁用,正常运行,异常 3种
        /// </summary>
        private List<DeviceStatusItemViewModel> Filter_DeviceStatus(List<DeviceStatusItemViewModel> sources, string filterValue)
        {
            if (sources == null || sources.Count <= 0)
            {
                return sources;
            }
            if (string.IsNullOrEmpty(filterValue) || string.IsNullOrEmpty(filterValue.Trim()))
            {
                return sources;
            }
            // Exact, case-sensitive match on the three constants. "All" or any other text falls to
            // default and returns the input unchanged.
            switch (filterValue)
            {
                case Disable_Str://设备被设置为禁用
                    {
                        return sources.Where(t => t.Enable == false).ToList();
                    }
                // Error is the exact opposite of Running among enabled devices, so each enabled
                // device falls into exactly one of the two.
                case Running_Str://设备启用　并且 设备正常运行并且通道连接良好
                    {
                        return sources.Where(t => t.Enable && t.DeviceStatus == DeviceStatus.Run.ToString() && t.ChannelStatus == ChannelStatus.Connect.ToString()).ToList();
                    }
                case Error_Str://设备启用　并且（设备异常或者 通道断开）
                    {
                        return sources.Where(t => t.Enable && (t.DeviceStatus != DeviceStatus.Run.ToString() || t.ChannelStatus != ChannelStatus.Connect.ToString())).ToList();
                    }
                default:
                    {
                        return sources;
                    }
            }
        }

        /// <summary>
        /// 通道信息
        /// </summary>
        private List<DeviceStatusItemViewModel> Filter_ChannelInfoOrDeviceInfo(List<DeviceStatusItemViewModel> sources, string filterValue)
        {
            if (sources == null || sources.Count <= 0)
            {
                return sources;
            }
            if (string.IsNullOrEmpty(filterValue) || string.IsNullOrEmpty(filterValue.Trim()))
            {
                return sources;
            }
            filterValue = filterValue.ToLower();
            // A device is kept if either its ChannelInfo or its DeviceInfo contains the text,
            // ignoring case; null fields do not match.
            return sources.Where(t => t.ChannelInfo?.ToLower()?.Contains(filterValue) == true || t.DeviceInfo?.ToLower()?.Contains(filterValue) == true).ToList();//包含
        }

        /// <summary>
        /// Resets the name and info texts to empty and the three choice texts to "All", then
        /// rebuilds, which lists every known device.
        /// </summary>
        public void ExcuteClearFilter()
        {
            this.DeviceName = string.Empty;
            this.DeviceStatusText = All_Str;
            this.DeviceTypeText = All_Str;
            this.ChannelStatusText = All_Str;
            this.ChannelInfo = string.Empty;
            this.ExcuteFilter();
        }
        #endregion

        #region 饼图相关
        public Visibility PieVisibility { get { return _pieVisibility; } set { if (_pieVisibility != value) { _pieVisibility = value; OnPropertyChanged("PieVisibility"); } } }
        /// <summary>
        /// Starts collapsed; RefleshPieChart shows the pies only while there are child rows.
        /// </summary>
        private Visibility _pieVisibility = Visibility.Collapsed;
        public SeriesCollection PieChartDeviceSatus { get { return _pieChartDeviceSatus; } set { if (_pieChartDeviceSatus != value) { _pieChartDeviceSatus = value; OnPropertyChanged("PieChartDeviceSatus"); } } }
        private SeriesCollection _pieChartDeviceSatus = new SeriesCollection();
        public SeriesCollection PieChartDeviceType { get { return _pieChartDeviceType; } set { if (_pieChartDeviceType != value) { _pieChartDeviceType = value; OnPropertyChanged($"PieChartDeviceType"); } } }
        private SeriesCollection _pieChartDeviceType = new SeriesCollection();

        /// <summary>
        /// 刷新饼图
        /// </summary>
        private void RefleshPieChart()
        {
            // Counts are taken over the filtered children, not over all known devices.
            if (ChildViewModels == null || ChildViewModels.Count <= 0)
            {
                PieVisibility = Visibility.Collapsed;
                return;
            }
            PieVisibility = Visibility.Visible;
            int disableCount = ChildViewModels.Count(t => (t as DeviceStatusItemViewModel).Enable == false);
            // Unlike Filter_DeviceStatus, these counts look only at ChannelStatus. An enabled
            // device on a Connect channel counts as running whatever its DeviceStatus is.
            int runningCount = ChildViewModels.Count(t => (t as DeviceStatusItemViewModel).Enable == true && (t as DeviceStatusItemViewModel).ChannelStatus == ChannelStatus.Connect.ToString());
            int errorCount = ChildViewModels.Count(t => (t as DeviceStatusItemViewModel).Enable == true && (t as DeviceStatusItemViewModel).ChannelStatus != ChannelStatus.Connect.ToString());
            // The series are rebuilt only when a count changes, so an unchanged board is not
            // redrawn every 3 seconds.
            if (_disableCount != disableCount || _runningCount != runningCount || _errorCount != errorCount)
            {
                _disableCount = disableCount;
                _runningCount = runningCount;
                _errorCount = errorCount;
                PieChartDeviceSatus?.Clear();
                PieChartDeviceSatus?.Add(new PieSeries() { Values = new ChartValues<double> { (double)_disableCount }, Title = Disable_Str, Fill = System.Windows.Media.Brushes.LightGray, DataLabels = true });
                PieChartDeviceSatus?.Add(new PieSeries() { Values = new ChartValues<double> { (double)_runningCount }, Title = Running_Str, Fill = System.Windows.Media.Brushes.MediumSeaGreen, DataLabels = true });
                PieChartDeviceSatus?.Add(new PieSeries() { Values = new ChartValues<double> { (double)_errorCount }, Title = Error_Str, Fill = System.Windows.Media.Brushes.Tomato, DataLabels = true });
            }
            // Devices are grouped by DeviceType, and the groups are serialized to a string that
            // acts as the change signature for the type chart.
            var groups = ChildViewModels.ToLookup(t => (t as DeviceStatusItemViewModel).DeviceType).Select(t => new { Key = t.Key, Count = t.Count() });//根据设备Type分组
            string jsonGroups = groups.JsonSerialize().ToString();
            if (jsonGroups != _deviceTypesStr)
            {
                _deviceTypesStr = jsonGroups;
                PieChartDeviceType?.Clear();
                PieChartDeviceType?.AddRange(groups.Select(t => new PieSeries { Values = new ChartValues<int> { t.Count }, Title = t.Key, DataLabels = true }));
            }
        }
        /// <summary>
        /// These start at -1, which no count can equal, so the first refresh always builds the
        /// status series.
        /// </summary>
        private int _disableCount = -1;
        private int _runningCount = -1;
        private int _errorCount = -1;
        private string _deviceTypesStr = "a";
        #endregion

        protected override bool IsModelMap { get; set; } = false;//是否启用Model映射
        /// <summary>
        /// 释放
        /// </summary>
        public override void Dispose()
        {
            // _canScan is cleared first so a pass in progress stops at its next check. Once the
            // gateway list is nulled, a Scan that is still looping returns at its first check.
            this._canScan = false;
            // On .NET Framework, Abort raises ThreadAbortException in Scan, which its dedicated
            // catch block absorbs.
            _thread?.Abort();
            base.Dispose();
            // The children are cleared after base.Dispose, and the lookup tables and option lists
            // below are both emptied and nulled.
            this.ClearChilds();
            _gatewayViewModels?.Clear();
            _gatewayViewModels = null;
            _dicDevices?.Clear();
            _dicDevices = null;
            _dicDeviceStatus_IntStr?.Clear();
            _dicDeviceStatus_IntStr = null;
            _dicChannelStatus_IntStr?.Clear();
            _dicChannelStatus_IntStr = null;
            DeviceStatusDic?.Clear();
            DeviceStatusDic = null;
            DeviceTypeDic?.Clear();
            DeviceTypeDic = null;
            ChannelStatusDic?.Clear();
            ChannelStatusDic = null;
            PieChartDeviceSatus?.Clear();
            PieChartDeviceSatus = null;
            PieChartDeviceType?.Clear();
            PieChartDeviceType = null;
            this.PieVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Same pattern as Start and Stop, using the remote "RestartDevice" call, but declared
        /// public.
        /// </summary>
        public bool Restart(GatewayViewModel gatewayViewModel, string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName) || gatewayViewModel == null)
            {
                return false;
            }
            InvokeMessage invokeMessage = gatewayViewModel.Channel.ExecRemoteMethod<InvokeMessage>("RestartDevice", new object[] { deviceName }, null, 5000);
            if (invokeMessage == null)
            {
                return false;
            }
            return invokeMessage.IsSuccess;
        }
    }
}
