/*
 * Lets the user pick a DLT645 register from a list and writes the choice back to the IO tag view
 * model that opened it. Init keeps that view model, seeds SelectVar with the given string and
 * fills the list from a new device's registers. The list is filled only when the tag's parent is
 * an IOTagListViewModel. A double-click then copies SelectVar into the tag's Register and raises
 * NotifyClose with a true result. CreateWindowSetting wraps the control in a fixed-size, centred
 * window, and Init must run before any double-click so the tag view model is set.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Input;

using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IO.DLT645;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.IO.DLT645Config
{
    /// <summary>
    /// DLT645BrowserView.xaml 的交互逻辑
    /// </summary>
    public partial class DLT645BrowserView : UserControl,IRegisterBrowser,INotifyClose
    {
      
        public event EventHandler<DialogResultEventArgs> NotifyClose;
        /// <summary>
        /// 初始化构造函数
        /// </summary>
        public DLT645BrowserView()
        {
            InitializeComponent();
         
        }

        private IOTagViewModel IOTagViewModel { get; set; } 
        public string SelectVar { get; set; }
        
        /// <summary>
        /// A null SelectVar makes the double-click do nothing; otherwise the tag is updated before
        /// listeners are told to close.
        /// </summary>
        private void main_lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SelectVar != null)
            {
                this.IOTagViewModel.Register = SelectVar;                
                if (NotifyClose != null)
                {
                    NotifyClose(this, new DialogResultEventArgs(true));
                }                 
            }
        }

        public string Result { get; set; }

        public string AccessLeveL { get; set; }

        public string ErrorMessage { get; set; }

        public MellariaWindowSetting CreateWindowSetting()
        {
            // The window's content is this control itself, so the host shows the list directly.
            MellariaWindowSetting window = new MellariaWindowSetting()
            {
                ResizeMode = ResizeMode.NoResize,
                Title = "DLT645变量浏览器",
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = this
            };
            return window;
        }

        public bool Init(IOTagViewModel param, string str)
        {
            this.IOTagViewModel = param;
            // For any other parent the list stays empty, yet the string is still stored and true
            // is returned.
            if (this.IOTagViewModel.Parent is IOTagListViewModel)
            {
                DLT645Device device = new DLT645Device();
                this.main_lst.ItemsSource = device.GetRegisters();
            }
            SelectVar = str;
            return true;
        }
    }
}
