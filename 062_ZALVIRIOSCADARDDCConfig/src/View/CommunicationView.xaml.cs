/*
 * Hosts the redundancy communication panel. It binds the given view model as data context, shows a
 * port hint, and raises RddcEnabledChanged with the checkbox state whenever the project-redundancy
 * box is clicked, so the owning view can react.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.RDDCConfig.ViewModel;

namespace ZALVIRIO.SCADA.RDDCConfig.View
{
    /// <summary>
    /// CommunicationView.xaml 的交互逻辑
    /// </summary>
    public partial class CommunicationView : UserControl
    {
        public event EventHandler<RddcEnabledEventArgs> RddcEnabledChanged;
        private readonly CommunicationViewModel _communicationViewModel;

        public CommunicationView(CommunicationViewModel communicationViewModel)
        {
            InitializeComponent();
            _communicationViewModel = communicationViewModel;
            DataContext = communicationViewModel;
            // The hint's numbers match what CommunicationViewModel.IsPortValid accepts: 7672, or
            // any port from 7777 through 7888.
            Remote_PortDesc.Content=Local_PortDesc.Content = $@"提示：系统默认端口号：{7672}，用户可以自定义的范围为{7777}~{7888}";
       }

        private void ProjectRddc_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) state is reported as
            // disabled.
            RddcEnabledChanged?.Invoke(this, new RddcEnabledEventArgs(ProjectRddc.IsChecked == true));
        }
    }

    public class RddcEnabledEventArgs : EventArgs
    {
        public bool Enabled { get; private set; }

        public RddcEnabledEventArgs(bool enabled)
        {
            Enabled = enabled;
        }
    }
}
