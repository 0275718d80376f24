/*
 * Browser dialog for picking an IO tag's register from a EUROMAP63 device's system parameters.
 * Init must run first: it stores the tag view model, fills the list, and seeds SelectVar. A
 * double-click writes SelectVar to the tag's Register and raises NotifyClose with a true result.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.IO.EUROMAP63Config
{
    /// <summary>
    /// Eu63BrowserView.xaml 的交互逻辑
    /// </summary>
    public partial class Eu63BrowserView : UserControl, IRegisterBrowser, INotifyClose
    {
        public event EventHandler<DialogResultEventArgs> NotifyClose;

        private IOTagViewModel IOTagViewModel { get; set; }

        public string SelectVar { get; set; }

        public string Result { get; set; }

        public string AccessLeveL { get; set; }

        public string ErrorMessage { get; set; }

        public Eu63BrowserView()
        {
            InitializeComponent();
        }

        private void main_lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // When SelectVar is null, nothing is written and the dialog stays open.
            if(this.SelectVar != null)
            {
                this.IOTagViewModel.Register = this.SelectVar;
                this.NotifyClose?.Invoke(this, new DialogResultEventArgs(true));
            }
        }

        public MellariaWindowSetting CreateWindowSetting()
        {
            MellariaWindowSetting result = new MellariaWindowSetting
            {
                ResizeMode = ResizeMode.NoResize,
                Title = "EU63服务器浏览",
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = this
            };
            return result;
        }

        public bool Init(IOTagViewModel param, string str)
        {
            this.IOTagViewModel = param;
            // If the parent is not an IOTagListViewModel, or its device is not a EUROMAP63Device,
            // the list stays empty but Init still returns true.
            if(this.IOTagViewModel.Parent is IOTagListViewModel viewModel)
            {
                if(viewModel.Device is EUROMAP63.EUROMAP63Device device)
                {
                    this.main_lst.ItemsSource = device.GetSystemPara();
                }
            }
            // Whatever string is passed becomes the initial selection, and a double-click commits
            // it unchanged if nothing else updates SelectVar.
            this.SelectVar = str;
            return true;
        }
    }
}
