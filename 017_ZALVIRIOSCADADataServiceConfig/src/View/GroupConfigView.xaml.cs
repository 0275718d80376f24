/*
 * Dialog that shows the given sort flag in its IsSort checkbox and sets DialogResult to true
 * before closing when Save is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    /// <summary>
    /// GroupConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class GroupConfigView : Window
    {
        public GroupConfigView(bool isSort)
        {
            InitializeComponent();

            IsSort.IsChecked = isSort;
        }

        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
    }
}
