/*
 * A picker control that shows a fixed list of measurement names and writes the chosen one into the
 * tag view model's Register. A host first calls Init with the tag and the current register text,
 * then uses CreateWindowSetting to get a centered, non-resizable window holding this control. A
 * double-click stores SelectVar into the tag and raises NotifyClose with a true result, so the
 * host can close the window.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.IO.PW3335Config
{
    /// <summary>
    /// PW3335BrowserView.xaml 的交互逻辑
    /// </summary>
    public partial class PW3335BrowserView : UserControl, IRegisterBrowser, INotifyClose
    {
        /// <summary>
        /// Raised only from the double-click handler, and only with a true result.
        /// </summary>
        public event EventHandler<DialogResultEventArgs> NotifyClose;

        private IOTagViewModel IOTagViewModel { get; set; }
        public string SelectVar { get; set; }
        public string Result { get; set; }
        public string AccessLeveL { get; set; }
        public string ErrorMessage { get; set; }

        public PW3335BrowserView()
        {
            this.InitializeComponent();
        }

        private void main_lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // When no value is selected, the double-click does nothing and the window stays open.
            if (SelectVar != null)
            {
                IOTagViewModel.Register = SelectVar;
                NotifyClose?.Invoke(this, new DialogResultEventArgs(true));
            }
        }

        #region IRegisterBrowser 成员
        public MellariaWindowSetting CreateWindowSetting()
        {
            return new MellariaWindowSetting() { ResizeMode = ResizeMode.NoResize, Title = "PW3332变量浏览器", WindowStartupLocation = WindowStartupLocation.CenterScreen, Content = this };
        }

        public bool Init(IOTagViewModel param, string str)
        {
            this.IOTagViewModel = param;
            // The fixed list is set only when the tag's parent is a tag list view model; for any
            // other parent, Init gives the list no items source.
            if ((this.IOTagViewModel.Parent is IOTagListViewModel) == true)
            {
                //tag来自点表
                this.main_lst.ItemsSource = new List<string>() { "Voltag(V)", "Current(A)", "Frequency(FREQ)", "Power(W)", "PowerFactor(PF)", "ElectricEnergy(WH)", "TIME", "VoltAmpere(VA)" };
            }
            // The passed-in string becomes the starting selection, and Init returns true on every
            // path.
            this.SelectVar = str;
            return true;
        }
        #endregion IRegisterBrowser 成员
    }
}
