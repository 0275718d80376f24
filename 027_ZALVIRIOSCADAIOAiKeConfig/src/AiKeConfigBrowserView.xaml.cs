/*
 * On a double-click in its list, this user control copies SelectVar into the Register of its tag
 * view model and raises NotifyClose with a true dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.IOConfig.ViewModel;

namespace ZALVIRIO.SCADA.IO.AiKeConfig
{
    /// <summary>
    /// AiKeConfigBrowserView.xaml 的交互逻辑
    /// </summary>
    public partial class AiKeConfigBrowserView : UserControl,INotifyClose
    {
        public event EventHandler<DialogResultEventArgs> NotifyClose;

        private IOTagViewModel IOTagViewModel { get; set; }

        public string SelectVar { get; set; }
        public string Result { get; set; }
        public string AccessLeveL { get; set; }

        public string ErrorMessage { get; set; }

        public AiKeConfigBrowserView()
        {
            InitializeComponent();
        }

        private void main_lst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // When SelectVar is null the handler returns early, so Register keeps its old value
            // and no close event is raised.
            if (SelectVar is null)
            {
                return;
            }
            IOTagViewModel.Register = SelectVar;
            NotifyClose?.Invoke(this, new DialogResultEventArgs(true));
        }
    }
}
