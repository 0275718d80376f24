/*
 * Lets the user pick a PF4000 variable name for an IO tag from a list in a dialog window. A host
 * calls Init with the tag's view model and its current register text, then shows this control
 * through CreateWindowSetting. A double-click on the list writes SelectVar into the tag's Register
 * and raises NotifyClose with a true result.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZALVIRIO.SCADA.IO.PF4000;

namespace ZALVIRIO.SCADA.IO.PF4000Config
{
    /// <summary>
    /// PF4000BrowserView.xaml 的交互逻辑
    /// </summary>
    public partial class PF4000BrowserView : UserControl, IRegisterBrowser, INotifyClose
    {
        public PF4000BrowserView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Raised only from the double-click handler, with a true result, after the register has
        /// been written.
        /// </summary>
        public event EventHandler<DialogResultEventArgs> NotifyClose;
        /// <summary>
        /// 通讯类对象。
        /// </summary>
        private IOTagViewModel IOTagViewModel { get; set; }
        /// <summary>
        /// 选中的变量。
        /// </summary>
        public string SelectVar { get; set; }
        public string Result { get; set; }

        /// <summary>
        /// 权限值
        /// </summary>
        public string AccessLeveL { get; set; }
        /// <summary>
        /// 异常信息
        /// </summary>
        public string ErrorMessage { get; set; }

        private void main_lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A null SelectVar leaves the dialog open, while any non-null value, even an empty
            // string, is committed. SelectVar holds the text passed to Init unless something
            // changes it afterward.
            if (SelectVar != null)
            {
                // IOTagViewModel is assigned only in Init, so Init must run before the list is
                // double-clicked or this line throws.
                IOTagViewModel.Register = SelectVar;
                NotifyClose?.Invoke(this, new DialogResultEventArgs(true));
            }
        }


        public MellariaWindowSetting CreateWindowSetting()
        {
            var setting = new MellariaWindowSetting();
            // The window is fixed-size and centred on screen, and it hosts this same control
            // instance as its content.
            setting.ResizeMode = System.Windows.ResizeMode.NoResize;
            setting.Title = "FP4000变量浏览器";
            setting.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            setting.Content = this;
            return setting;
        }

        public bool Init(IOTagViewModel param, string str)
        {
            IOTagViewModel = param;
            // The fixed name list is supplied only when the tag belongs to an IOTagListViewModel.
            // For any other parent, the list keeps whatever ItemsSource it already had.
            if (IOTagViewModel.Parent is IOTagListViewModel)
            {
                main_lst.ItemsSource = new List<string>
                                            {
                                                "CellID",
                                                "ChannelID",
                                                "TorqueControllerName",
                                                "VINNumber",
                                                "IdentifierData",
                                                "JobID",
                                                "ParameterSetNumber",
                                                "BatchSize",
                                                "BatchCounter",
                                                "TighteningStatus",
                                                "TorqueStatus",
                                                "AngleStatus",
                                                "TorqueMinLimit",
                                                "TorqueMaxLimit",
                                                "TorqueFinalTarget",
                                                "Torque",
                                                "Angle",
                                                "AngleMin",
                                                "AngleMax",
                                                "FinalAngleTarget",
                                                "TimeStamp",
                                                "LastChangeParmeterSetTime",
                                                "BatchStatus",
                                                "TighteningID"
                                            };
            }
            // Seeds SelectVar with the caller's value. Init reports success in every case,
            // including when no names were loaded.
            SelectVar = str;
            return true;
        }
    }
}
