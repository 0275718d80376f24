/*
 * Code-behind for a user control that only loads its XAML layout and adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IOTServiceConfig.View
{
    /// <summary>
    /// DescriptionView.xaml 的交互逻辑
    /// </summary>
    public partial class DescriptionView : UserControl
    {
        public DescriptionView()
        {
            InitializeComponent();
        }
    }
}
