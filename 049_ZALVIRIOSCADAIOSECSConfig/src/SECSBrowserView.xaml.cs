/*
 * Lets the user pick a SECS status variable for an IO tag and hand the choice back to the window
 * hosting this control. Init must run before any double-click. It stores the tag model, fills the
 * list with the status variable names of the SECS device that owns the tag's list, and seeds the
 * current selection. A double-click then writes the selection into the tag's Register and raises
 * NotifyClose with a true result.
 */
using System;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.IO.SECS;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.IO.SECSConfig
{
    /// <summary>
    /// SECSBrowserView.xaml 的交互逻辑
    /// </summary>
    public partial class SECSBrowserView : UserControl, IRegisterBrowser, INotifyClose
    {
        #region 属性
        /// <summary>
        /// 变量浏览器属性
        /// </summary>
        private IOTagViewModel IOTagViewModel { get; set; }
        public string SelectVar { get; set; }
        public string Result { get; set; }

        public string AccessLeveL { get; set; }

        public string ErrorMessage { get; set; }
        #endregion 属性
        #region 构造函数
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public SECSBrowserView()
        {
            this.InitializeComponent();
        }


        #endregion 构造函数
        #region 成员函数
        #region 事件处理
        /// <summary>
        /// With no selection the handler does nothing and the dialog stays open. Otherwise it
        /// overwrites the tag's Register first and only then raises NotifyClose, so whoever handles
        /// the true result already sees the new register.
        /// </summary>
        private void main_lst_MouseDoubleClick( object sender, MouseButtonEventArgs e )
        {
            if ( SelectVar != null )
            {
                IOTagViewModel.Register = SelectVar;
                if ( NotifyClose != null )
                {
                    NotifyClose( this , new DialogResultEventArgs( true ) );
                }
            }
        }

        #endregion 事件处理
        #endregion 成员函数
        #region INotifyClose 成员
        /// <summary>
        /// 事件
        /// </summary>
        public event EventHandler<DialogResultEventArgs> NotifyClose;
        /// <summary>
        /// 创建窗体
        /// </summary>
        /// <returns></returns>
        public MellariaWindowSetting CreateWindowSetting()
        {
            // The dialog is a fixed-size window centred on the screen, and its content is this
            // control itself.
            return new MellariaWindowSetting( )
            {
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Title = "SECS变量浏览器",
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                Content = this
            };
        }
        /// <summary>
        /// 初始化变量浏览器配置
        /// </summary>
        /// <param name="param"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool Init( IOTagViewModel param , string str )
        {
            IOTagViewModel = param;
            // If the parent is not a tag list, or its device is not a SECS device, the list stays
            // unfilled but Init still returns true.
            var list = IOTagViewModel.Parent as IOTagListViewModel;
            if ( list != null )
            {
                SECSDevice dev = list.Device as SECSDevice;
                if ( dev != null )
                {
                    this.main_lst.ItemsSource = dev.GetStatusVariableName();
                }
            }

            // This string becomes the starting selection. If it is null, double-clicks are ignored
            // until something else sets SelectVar.
            SelectVar = str;
            return true;
        }

        #endregion
    }
}
