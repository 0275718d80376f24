/*
 * Edits a gateway user: the view-model constructor fills the name and password boxes from it, and
 * the confirm handler writes both back only when neither is empty, otherwise showing a message.
 */
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// frmAddUser.xaml 的交互逻辑
    /// </summary>
    public partial class FrmAddUser : UserControl
    {
        #region Property
        private GatewayUserViewModel viewModel { get; set; }
        #endregion

        #region Constructor
        public FrmAddUser()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the named controls exist before
        /// they are filled.
        /// </summary>
        public FrmAddUser(GatewayUserViewModel userViewModel) :this()
        {
            viewModel = userViewModel;
            Txt_UserName.Text = viewModel.Name;
            PasswordBox.Password = viewModel.Password;
        }
        #endregion

        #region  事件函数
        private void btn_Confirm(object sender, RoutedEventArgs e)
        {
            if ( string.IsNullOrEmpty(Txt_UserName.Text) || string.IsNullOrEmpty(PasswordBox.Password))
            {
                // Marking the routed event handled stops it from travelling further along its
                // route while input is incomplete.
                e.Handled = true;
                // The name is checked first, so with both fields empty only the name message
                // appears.
                if (string.IsNullOrEmpty(Txt_UserName.Text))
                    ScadaWorkbenchManager.ShowMessage("用户名不能为空!", null);
                else
                    ScadaWorkbenchManager.ShowMessage("密码不能为空!", null);
            }
            else
            {
                viewModel.Name = Txt_UserName.Text;
                viewModel.Password = PasswordBox.Password;
            }
        } 
        #endregion

    }
}
