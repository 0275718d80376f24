/*
 * Binds a password box to the exit password of a SystemConfigViewModel, which must be the
 * DataContext or the casts throw. On load the box is seeded from the config before the handlers
 * are subscribed, so seeding never writes back. Focusing the box clears it, and each non-empty
 * edit is copied into both password properties.
 */
using ZALVIRIO.SCADA.SysConfigure.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Windows.Controls;

namespace RalmeBex.View
{
    /// <summary>
    /// SettingView.xaml 的交互逻辑
    /// </summary>
    public partial class SettingView : UserControl, INotifyClose
    {
        public SettingView()
        {
            InitializeComponent();
            Loaded += SettingView_Loaded;
        }



        void SettingView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SystemConfigViewModel config = (SystemConfigViewModel)DataContext;


            // When a password is required but none is stored, the box shows a fixed default. A
            // stored password longer than six characters is shown cut to its first six; for
            // example, eight characters become six. A stored password of six or fewer characters
            // leaves the box empty.
            if (config.RunnerExitNeedPassword && string.IsNullOrEmpty(config.RunnerExitPassword))
            {
                this.pwd.Password = "123456";
            }
            else if (!string.IsNullOrEmpty(config.RunnerExitPassword) && config.RunnerExitPassword.Length > 6)
            {
                this.pwd.Password = config.RunnerExitPassword.Substring(0, 6);
            }


            this.pwd.PasswordChanged += Pwd_PasswordChanged;

            pwd.GotFocus += Pwd_GotFocus;
        }

        public event EventHandler<DialogResultEventArgs> NotifyClose;

        private void Pwd_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            this.pwd.Password = string.Empty;
        }

        /// <summary>
        ///  密码框密码变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Pwd_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing the box on focus raises this event with an empty password; returning here
            // keeps that from wiping the stored password.
            if (string.IsNullOrEmpty(this.pwd.Password))
            {
                return;
            }

            ((SystemConfigViewModel)this.DataContext).RunnerExitSrcPassword = pwd.Password;
            ((SystemConfigViewModel)this.DataContext).RunnerExitPassword = pwd.Password;
        }
    }
}
