/*
 * Lets the user pick a table or view name from a database device and writes the pick into an IO
 * tag's Register. Init must run first: it keeps the tag view model, fills the list from the device
 * reached through the tag's parent list, and sets SelectVar. A double-click copies SelectVar into
 * the tag and raises NotifyClose with a true result. CreateWindowSetting wraps the control in a
 * fixed-size window centred on screen.
 */
namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig
{
    using ZALVIRIO.SCADA.IOConfig;
    using ZALVIRIO.SCADA.IOConfig.ViewModel;
    using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// 关联表选择
    /// </summary>
    public partial class TableNameBrowser : UserControl, IRegisterBrowser, INotifyClose
    {
        /// <summary>
        /// 关闭事件
        /// </summary>
        public event EventHandler<DialogResultEventArgs> NotifyClose;

        /// <summary>
        /// Set only by Init, and the double-click handler dereferences it, so Init has to run
        /// before the list is used.
        /// </summary>
        private IOTagViewModel IOTagViewModel { get; set; }

        public string SelectVar { get; set; }

        /// <summary>
        /// 结果值
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// 权限
        /// </summary>
        public string AccessLeveL { get; set; }

        public string ErrorMessage { get; set; }

        public TableNameBrowser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 双击
        /// </summary>
        private void main_lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A null SelectVar leaves the tag unchanged and the window open.
            if (this.SelectVar != null)
            {
                this.IOTagViewModel.Register = this.SelectVar;
                if (this.NotifyClose != null)
                {
                    this.NotifyClose(this, new DialogResultEventArgs(true));
                }
            }
        }

        /// <summary>
        /// 创建窗口
        /// </summary>
        public MellariaWindowSetting CreateWindowSetting()
        {
            MellariaWindowSetting windowSetting = new MellariaWindowSetting()
            {
                ResizeMode = ResizeMode.NoResize,
                Title = "数据表",
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = this
            };
            return windowSetting;
        }

        /// <summary>
        /// 初始化变量
        /// </summary>
        public bool Init(IOTagViewModel param, string str)
        {
            this.IOTagViewModel = param;
            // If the parent is not an IOTagListViewModel, or its device is not a DataBaseDevice,
            // the list gets no items here, yet Init still returns true.
            var ioTagListViewModel = this.IOTagViewModel.Parent as IOTagListViewModel;
            if (ioTagListViewModel != null)
            {
                var dataBaseDevice = ioTagListViewModel.Device as ZALVIRIO.SCADA.IO.EAP.DataBase.DataBaseDevice;
                if (dataBaseDevice != null)
                {
                    this.main_lst.ItemsSource = dataBaseDevice.GetTabeAndViewNames();
                }
            }
            // With no later change, a double-click commits the string passed in.
            SelectVar = str;
            return true;
        }
    }
}
