/*
 * Dialog code-behind that changes a gateway password: on confirm it checks that the two new
 * entries match, then sends the old and new passwords through Channel's remote ModifyPassword call
 * with a session token. Passwords are DES-encrypted or sent as typed, depending on the view
 * model's version number.
 */
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using System;
using ZALVIRIO.SCADA.GatewayConfig.Helper;
using System.Text.RegularExpressions;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
	/// <summary>
	///     ModifyPassWordView.xaml 的交互逻辑
	/// </summary>
	public partial class ModifyPassWordView
	{
		/// <summary>
		/// Must be set by the caller before confirming; it supplies both the remote call and the
		/// session id.
		/// </summary>
		public IGatewayChannel Channel { get; set; }
		/// <summary>
		/// 用户名
		/// </summary>
		public string UserName
		{
			get { return (string)GetValue(UserNameProperty); }
			set { SetValue(UserNameProperty, value); }
		}

		public static readonly DependencyProperty UserNameProperty =
			DependencyProperty.Register("UserName", typeof(string), typeof(ModifyPassWordView), new PropertyMetadata(""));
		private readonly GatewayViewModel _viewModel;

		public ModifyPassWordView(GatewayViewModel gatewayViewModel)
		{
			InitializeComponent();
			_viewModel = gatewayViewModel;
		}

		private void btn_Confirm(object sender, RoutedEventArgs e)
		{
			if (NewPasswordBox.Password != RepeatNewPasswordBox.Password)
			{
				UICore.Workbench.ScadaWorkbenchManager.ShowMessage("两次输入的密码不一致");
				return;
			}
			string oldpawd;
            string pawd;    
            // The trailing digits of Version are read as a long, e.g. "x.20211001120000" gives
            // 20211001120000, which is above the threshold, so encryption is used; with no
            // trailing digits long.Parse throws.
            if (long.Parse(Regex.Match(_viewModel.Version, @"\d{1,}$").Value) > 20210903000000L)
			{
				oldpawd = GatewayHelper.DesEncrypt(PasswordBox.Password);
				pawd = GatewayHelper.DesEncrypt(NewPasswordBox.Password);
			}
			else
			{
				oldpawd = PasswordBox.Password;
				pawd = NewPasswordBox.Password;
			}
			var result = Channel.ExecRemoteMethod<IOCore.Command.InvokeResult>("ModifyPassword",
				new object[] {TokenHelper.GetToken(Channel.SessionId), oldpawd, pawd });
			// A null result counts as failure.
			if (result?.IsSuccess == true)
			{
				ScadaWorkbenchManager.ShowMessage("密码修改成功");
				DialogResult = true;
			}
			else
			{
				ScadaWorkbenchManager.ShowMessage("密码修改错误\r\n" + result?.Message);
			}
		}
	}
}
