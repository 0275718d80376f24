using System.Text;
using System.Windows;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.SysConfigure.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.SysConfigure.Data
{
    /// <summary>
    /// 修改运行程序的退出密码：原密码须与已保存的一致，新密码输入两次
    /// </summary>
    public partial class ModifyPassWordView : Window
    {
        public SystemConfigViewModel SystemConfig { get; set; }

        public ModifyPassWordView()
        {
            InitializeComponent();
        }

        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            // No password saved yet: the old password is not asked for.
            if (!string.IsNullOrEmpty(SystemConfig.CachePassword) &&
                SafetyUtil.MD5(OldPassword.Password, Encoding.UTF8) != SystemConfig.CachePassword)
            {
                ScadaWindowManager.ShowMessage("原密码错误！", "提示");
                return;
            }
            if (NewPassword.Password != ConfirmPassword.Password)
            {
                ScadaWindowManager.ShowMessage("两次输入的密码不一致！", "提示");
                return;
            }
            SystemConfig.RunnerExitPassword = NewPassword.Password;
            DialogResult = true;
        }
    }
}
