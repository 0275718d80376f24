/*
 * Lets the user pick a register name for an IO tag from a list and closes its dialog when a name
 * is double-clicked. Init must run first: it stores the tag view model, preselects the given
 * string and, only when the tag's parent is a tag list view model, fills the list with a fixed set
 * of names. CreateWindowSetting wraps this control in a fixed-size window centred on screen. A
 * double-click writes SelectVar into the tag's Register and raises NotifyClose with a true result.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.IO.SolvaLor
{
    /// <summary>
    /// CaldaZaDownloaderBrowserView.xaml 的交互逻辑
    /// </summary>
    public partial class CaldaZaDownloaderBrowserView : UserControl, IRegisterBrowser, INotifyClose
    {
        public CaldaZaDownloaderBrowserView()
        {
            InitializeComponent();
        }

        public event EventHandler<DialogResultEventArgs> NotifyClose;

        IOTagViewModel IOTagViewModel { get; set; }

        public string SelectVar { get; set; }

        public string Result { get; set; }

        public string AccessLeveL { get; set; }

        public string ErrorMessage { get; set; }

        private void main_lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With no selection the double-click is ignored and the dialog stays open.
            if (SelectVar != null)
            {
                IOTagViewModel.Register = SelectVar;
                NotifyClose?.Invoke(this, new DialogResultEventArgs(true));
            }
        }

        public MellariaWindowSetting CreateWindowSetting()
        {
            var setting = new MellariaWindowSetting
            {
                ResizeMode = ResizeMode.NoResize,
                Title = "星河下载器变量浏览",
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = this
            };
            return setting;
        }

        public bool Init(IOTagViewModel param, string str)
        {
            IOTagViewModel = param;
            // Any other parent leaves ItemsSource unset, so the list shows nothing to pick.
            if (((BaseViewModel)IOTagViewModel).Parent is IOTagListViewModel)
            {
                this.main_lst.ItemsSource = new List<string>() { "X0", "X1", "X2", "X3", "X4", "X5", "X6", "X7" , "X8", "X9", "X10",
                    "X11", "X12", "X13", "X14", "X15", "Y0", "Y1", "Y2", "Y3", "Y4", "Y5", "Y6", "Y7", "WorkModel", "IP",
                    "Port", "Mask", "GateWay", "Version", "Progress", "WorkState", "ProgramPort" };
            }
            // The incoming string becomes the current selection, so a double-click without another
            // pick writes it back unchanged.
            SelectVar = str;
            return true;
        }
    }
}
