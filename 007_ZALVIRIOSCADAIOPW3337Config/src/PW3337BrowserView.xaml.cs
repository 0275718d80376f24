/*
 * Provides a picker for a PW3337 variable name that is written into an IO tag's register. Init
 * must run first: it stores the tag's view model and the caller's string as the current selection.
 * It fills the list with a fixed set of variable names only when the tag's parent is an
 * IOTagListViewModel. Double-clicking the list copies the selection onto the tag and raises
 * NotifyClose with a true result. CreateWindowSetting wraps this control in a fixed-size window
 * centred on the screen.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.IO.PW3337;

namespace ZALVIRIO.SCADA.IO.PW3337Config
{
    /// <summary>
    /// PW3337BrowserView.xaml 的交互逻辑
    /// </summary>
    public partial class PW3337BrowserView : UserControl, IRegisterBrowser, INotifyClose
    {
        #region Attribute

        private IOTagViewModel IOTagViewModel { get; set; }

        public string SelectVar { get; set; }

        #endregion

        #region IRegisterBrowser

        public string Result { get; set; }
        public string AccessLeveL { get; set; }
        public string ErrorMessage { get; set; }

        public event EventHandler<DialogResultEventArgs> NotifyClose;

        #endregion

        #region 构造函数

        public PW3337BrowserView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region 事件

        #region 双击获取变量地址

        private void main_lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // While no variable is selected, a double-click does nothing and the dialog stays
            // open.
            if (SelectVar != null)
            {//返回变量地址
                // This writes straight onto the tag passed to Init, so Init must already have run.
                IOTagViewModel.Register = SelectVar;
                // Raising the event with true tells the host to close the dialog as accepted.
                if (NotifyClose != null)
                {
                    NotifyClose(this, new DialogResultEventArgs(true));
                }
            }
        }
        #endregion
        #endregion

        #region 方法

        /// <summary>
        /// 提供创建窗口属性的接口
        /// </summary>
        /// <returns></returns>
        public MellariaWindowSetting CreateWindowSetting()
        {

            {
                return new MellariaWindowSetting()
                {
                    ResizeMode = System.Windows.ResizeMode.NoResize,
                    Title = "PW3337变量浏览器",
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Content = this,
                };
            }
        }
        #region Init
        public bool Init(IOTagViewModel param, string str)
        {
            this.IOTagViewModel = param;
            // For any other parent type, ItemsSource is left unset and the list has nothing to
            // pick.
            if (this.IOTagViewModel.Parent is IOTagListViewModel)
            {
                main_lst.ItemsSource = new List<string> {"Usum","Isum","PFSum","PSum","Voltag1(V)","Current1(A)","Frequency1(FREQ)","Power1(W)"
                ,"PowerFactor1(PF)","ElectricEnergy1(WH)","VoltAmpere1(VA)","Voltag2(V)","Current2(A)","Frequency2(FREQ)","Power2(W)"
                ,"PowerFactor2(PF)","ElectricEnergy2(WH)","VoltAmpere2(VA)","Voltag3(V)","Current3(A)","Frequency3(FREQ)","Power3(W)"
                ,"PowerFactor3(PF)","ElectricEnergy3(WH)","VoltAmpere3(VA)","TIME" };
            } 

            // Seeds the selection with the caller's value, so a non-null value can be written back
            // by a double-click.
            SelectVar = str;
            return true;
        }

        #endregion
        #endregion
    }
}
