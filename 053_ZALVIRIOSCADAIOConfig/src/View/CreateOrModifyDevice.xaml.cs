/*
 * Hosts the dialog for adding or editing one device. It places a common device-settings view, a
 * channel list view and a driver-specific view in three group boxes. The constructor looks up the
 * config info for the device type and builds those views in a fixed order. It keeps them in a list
 * that later drives validation and saving. CreateWindowSetting wraps the control in window
 * settings for the workbench to show. On OK, the view-model Error text of every view is gathered.
 * Only when none is reported are the BaseView models saved, the device re-initialised, the
 * redundancy settings confirmed and the dialog closed with a true result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// 对话框，用于添加设备及修改设备
    /// </summary>
    public partial class CreateOrModifyDevice : UserControl
    {

        /// <summary>
        /// 是否为修改
        /// </summary>
        private bool _isModify;

        /// <summary>
        /// 设备对象
        /// </summary>
        public BaseDevice Device;

        /// <summary>
        /// 设备数据集类模型
        /// </summary>
        private DeviceDataGridViewModel _deviceDataGridViewModel;

        /// <summary>
        /// 设备配置信息类
        /// </summary>
        private DeviceConfigInfo _deviceConfigInfo;

        /// <summary>
        /// 视图集合，包含[Device]视图，[Channel]视图，[各个驱动特有]视图等
        /// </summary>
        private List<UserControl> _userControls;

        /// <summary>
        /// Window title stored by CreateWindowSetting and used as a prefix in log messages; it is
        /// null until that method runs.
        /// </summary>
        private string _title;

        /// <summary>
        /// Device视图
        /// </summary>
        private DeviceComConfigView _deviceComConfigView;
        /// <summary>
        /// 支持通道视图
        /// </summary>
        private ChannelListView _userControlChannelView;

        public CreateOrModifyDevice(DeviceDataGridViewModel deviceDataGridViewModel, BaseDevice device, bool modify)
        {
            InitializeComponent();
            _isModify = modify;
            _userControls = new List<UserControl>();
            // A null data-grid view model is only logged; construction goes on and the null is
            // passed to DeviceComConfigView in Init.
            if (deviceDataGridViewModel != null)
            {
                _deviceDataGridViewModel = deviceDataGridViewModel;
            }
            else
            {
                Logger.Trace(_title + " 页面传进来的设备列表的_deviceListViewModel为null,此问题会可能导致[设备组名]的下拉框没有下拉选项");
            }

            Device = device;
            // The device type selects the config info whose GetDeviceView supplies the
            // driver-specific view built in Init.
            _deviceConfigInfo = DeviceInfoHelper.GetDeviceConfigInfo(Device.DeviceType);
            Init();
        }
        /// <summary>
        /// 绘图初始化
        /// </summary>
        private void Init()
        {
            // Any exception while building the views is logged and shown, leaving _userControls
            // holding only the views added before the failure.
            try
            {
                _deviceComConfigView = new DeviceComConfigView(_deviceDataGridViewModel, Device, _isModify);
                grp_device.Content = _deviceComConfigView;
                _userControls.Add(_deviceComConfigView);
                _userControlChannelView = new ChannelListView(Device);
                grp_channel.Content = _userControlChannelView;
                _userControls.Add(_userControlChannelView);
                // This must come after the channel view exists, because Set builds the redundancy
                // view from the channel list view model, and RddcConfirm later relies on that
                // view.
                _deviceComConfigView.Set(_userControlChannelView.GetViewModel());
                UserControl driveView = _deviceConfigInfo.GetDeviceView(Device);
                grp_protocl.Content = driveView;
                // The list order (device, channel, driver) fixes the order in which error messages
                // are joined and models are saved.
                _userControls.Add(driveView);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
                ScadaWorkbenchManager.ShowException(exception, "界面加载出现异常！");
            }
        }
        /// <summary>
        /// 保存所有Model
        /// </summary>
        private void SaveModel()
        {
            if (_userControls != null && _userControls.Count > 0)
            {
                foreach (var userControl in _userControls)
                {
                    try
                    {
                        if (userControl == null)
                        {
                            Logger.Warn(_title + "页面在保存时，userControl为null");
                            continue;
                        }
                        // Only BaseView instances are saved, and SaveModel is resolved at run time
                        // through dynamic. A failure on one view is logged and shown, and the loop
                        // carries on with the next view.
                        if (userControl is BaseView)
                        {
                            ((dynamic)userControl).SaveModel();
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Exception(exception);
                        ScadaWorkbenchManager.ShowException(exception, "保存出现异常！");
                    }
                }
            }
            // Runs once all views have been visited, even when some saves failed.
            Device?.Init();
        }
        /// <summary>
        /// 点击确定按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_OK_Click(object sender, RoutedEventArgs e)
        {
            if (CheckIfIsLegal())
            {
                // Order matters here: models are saved first, then the redundancy settings are
                // confirmed, and setting DialogResult last closes the hosting window.
                SaveModel();
                _deviceComConfigView.RddcConfirm();
                Window.GetWindow(this).DialogResult = true;
                return;
            }
            // Invalid input leaves the dialog open; CheckIfIsLegal has already shown the collected
            // errors.
            e.Handled = true;
        }
        /// <summary>
        /// 点击取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Cancel_Click(object sender, RoutedEventArgs e)
        {
        }
        private bool CheckIfIsLegal()
        {
            bool bIsLegal = true;
            string error = string.Empty;
            if (_userControls != null && _userControls.Count > 0)
            {
                foreach (var userControl in _userControls)
                {
                    try
                    {
                        if (userControl == null)
                        {
                            Logger.Info(_title + "页面在检查非法项时，userControl为null");
                            continue;
                        }
                        // Every view, BaseView or not, is asked for ViewModel.Error through
                        // dynamic. A view without that member throws, which is logged and treated
                        // as no error.
                        string msg = ((dynamic)(userControl)).ViewModel.Error;
                        if (!string.IsNullOrEmpty(msg) && !string.IsNullOrWhiteSpace(msg))
                        {
                            // Each message gets "\n\r" appended, so views reporting A and B
                            // produce one text listing A, then B.
                            error = error + msg + "\n\r";
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Exception(exception);
                    }
                }
            }

            // Any collected text marks the input illegal, and all errors appear together in a
            // single message.
            if (!string.IsNullOrEmpty(error))
            {
                bIsLegal = false;
                ScadaWorkbenchManager.ShowMessage(error);
            }
            return bIsLegal;
        }

        public MellariaWindowSetting CreateWindowSetting(string title, bool isModify)
        {
            // Updates only the flag; the views created in Init keep the value given to the
            // constructor.
            _isModify = isModify;
            _title = title;

            MellariaWindowSetting windowSetting = new MellariaWindowSetting
            {
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Title = title,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = this
            };
            return windowSetting;
        }
    }
}
