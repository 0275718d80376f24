/*
 * Asks the user to pick an account and enter a password, checks them through the gateway view
 * model, and closes with a dialog result. The constructor preselects the first key of DicUsers and
 * binds the window to the shared view model, so the chosen account arrives in UsersText. On
 * confirm, the version string decides whether the password is sent DES-encrypted through
 * GatewayHelper or as typed. A successful login with the built-in default password forces a
 * password-change dialog, and that dialog's result becomes this window's result.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.GatewayConfig.Helper;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    ///     CheckAuthorizeView.xaml 的交互逻辑
    /// </summary>
    public partial class CheckAuthorizeView : Window
    {
        private readonly GatewayViewModel _viewModel;

        public CheckAuthorizeView(GatewayViewModel gatewayViewModel)
        {
            _viewModel = gatewayViewModel;
            InitializeComponent();
            // With no users, the account stays whatever the view model already holds.
            if (_viewModel.DicUsers.Keys.ToList().Count != 0)
            {
                _viewModel.UsersText = _viewModel.DicUsers.Keys.ToList()[0];
            }
            this.DataContext = _viewModel;
            Loaded+=new RoutedEventHandler(CheckAuthorizeView_Loaded);
        }

        private void CheckAuthorizeView_Loaded(object sender, RoutedEventArgs e)
        {
            //向密码框加载焦点
            PasswordBox.Focus();
        }

        private void btn_Confirm(object sender, RoutedEventArgs e)
        {
            // Takes the run of digits at the end of Version; a version that does not end in digits
            // gives an empty match, and long.Parse then throws.
            var verNum = long.Parse(Regex.Match(_viewModel.Version, @"\d{1,}$").Value);
            InvokeResult checkResult=null;
            // Versions whose trailing number is above this threshold receive the encrypted
            // password; equal or lower ones get the plain text.
            if (verNum > 20210903000000)
            {
                 checkResult =
                _viewModel.CheckAuthorize(_viewModel.UsersText,
                    GatewayHelper.DesEncrypt(PasswordBox.Password));
            }
            else
            {
                checkResult=
                    _viewModel.CheckAuthorize(_viewModel.UsersText,PasswordBox.Password );
                
            }
            if (checkResult.IsSuccess)
            {
                // The comparison uses the password as typed, not the encrypted form.
                if (PasswordBox.Password == "123456")
                {
                    MessageBox.Show("当前使用的是默认密码,请修改后重新登录");
                    var viewModel = new ModifyPassWordView(_viewModel);
                    viewModel.UserName = _viewModel.UsersText;
                    viewModel.Channel = _viewModel.Channel;
                    // The change-password dialog's result is passed on, so a cancelled change does
                    // not report success to the caller.
                    DialogResult = viewModel.ShowDialog();
                }
                else
                {
                    DialogResult = true;
                }

                Close();
            }
            else
            {
                // Supplies a generic failure text when the check fails without saying why.
                if (string.IsNullOrEmpty(checkResult.Message))
                {
                    checkResult.Message = "账号或密码错误,登陆失败";
                }

                MessageBox.Show(checkResult.Message);
            }
        }

        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            // Fixed 240 by 150 size, centred and not resizable, with the window itself as the
            // content.
            var width = 240;
            var height = 150;

            var setting = new MellariaWindowSetting
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Height = height,
                Width = width,
                ShowInTaskbar = false,
                Title = title,
                Content = this
            };
            return setting;
        }

        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
