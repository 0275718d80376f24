/*
 * Provides the password dialog content, which reports its result through NotifyClose. It raises
 * true when the MD5 hash of the typed password matches the configured RunnerExitPassword, and
 * false on cancel. A wrong password shows a message and keeps the dialog open. CreateWindowSetting
 * wraps this control in a fixed-size, centered window setting that the caller passes to
 * ScadaWindowManager.ShowWindow.
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.Runner
{
    /// <summary>
    /// FrmPasswordCheck.xaml 的交互逻辑
    /// </summary>
    public partial class FrmPasswordCheck : UserControl,INotifyClose
    {
        /// <summary>
        /// Read once when the control is created, so later configuration changes do not affect an
        /// open dialog.
        /// </summary>
        private SystemConfig SystemConfig { get; set; } = SystemConfigService.GetInstance().SystemConfig;

        /// <summary>
        /// 敏感操作验证【设定窗体内需要输入的密码】
        /// </summary>
        /// <param name="description">需要说明的什么操作<see cref="string"/></param>
        public FrmPasswordCheck(string description)
        {
            InitializeComponent();
            label_description.Content = description;
        }

        public event EventHandler<DialogResultEventArgs> NotifyClose;

        /// <summary>
        /// 确认
        /// </summary>
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Hashes the UTF-8 bytes and compares strings exactly, so the stored value must match
            // SafetyUtil.MD5's output format.
            if (SafetyUtil.MD5(pwd.Password, Encoding.UTF8) == SystemConfig.RunnerExitPassword)
            {
                NotifyClose?.Invoke(this, new DialogResultEventArgs(true));
            }
            else
            {
                // NotifyClose is not raised, so the user can retry.
                ScadaWindowManager.ShowMessage("密码错误！", "提示");
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            NotifyClose?.Invoke(this, new DialogResultEventArgs(false));
        }

        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            // Content is this instance, so each control serves a single window.
            return new MellariaWindowSetting
            {
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Title = title,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = this
            };
        }
    }
}
