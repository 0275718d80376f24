/*
 * Hosts the system configuration form. Its constructors attach a SystemConfigViewModel as
 * DataContext and fill the language list. The folder buttons write the chosen paths into the view
 * model, and the confirm handler checks the exit password, calls Save and raises NotifyClose.
 * CreateWindowSetting wraps this control as window content, so the host learns that editing is
 * finished through NotifyClose.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.SysConfigure.ViewModel;
using ZALVIRIO.SCADA.Common;


namespace ZALVIRIO.SCADA.SysConfigure.View
{
    /// <summary>
    /// SmomSystemConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class SmomSystemConfigView : System.Windows.Controls.UserControl,INotifyClose
    {
        public bool IsClosed = false;
        public event EventHandler<DialogResultEventArgs> NotifyClose;
        public readonly SystemConfigViewModel ViewModel;
        private bool passWordIsChanged;
        /// <summary>
        /// With isRuntime true the path group is disabled after InitializeComponent, which must run
        /// first so that PathGroup and CB_Language exist.
        /// </summary>
        public SmomSystemConfigView(SystemConfigViewModel configViewModel, bool isRuntime = false)
        {
            this.ViewModel = configViewModel;
            this.DataContext = this.ViewModel;

            InitializeComponent();
            if (isRuntime)
            {
                PathGroup.IsEnabled = false;
            }
            // Each entry shows its Key as the display text, while SelectedValue yields its Value,
            // such as en-us.
            CB_Language.ItemsSource = new Dictionary<string, string>() { { "简体中文", "zh-cn" }, { "English", "en-us" } };
            CB_Language.DisplayMemberPath = "Key";
            CB_Language.SelectedValuePath = "Value";
        }
        /// <summary>
        /// Builds its own view model from SystemConfigService's current SystemConfig and, unlike
        /// the other constructor, never disables the path group.
        /// </summary>
        public SmomSystemConfigView()
        {
            this.ViewModel = new SystemConfigViewModel(SystemConfigService.GetInstance().SystemConfig);

            this.IsClosed = false;

            this.DataContext = this.ViewModel;

            InitializeComponent();
            CB_Language.ItemsSource = new Dictionary<string, string>() { { "简体中文", "zh-cn" }, { "English", "en-us" } };
            CB_Language.DisplayMemberPath = "Key";
            CB_Language.SelectedValuePath = "Value";
        }

        private void Pwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.passWordIsChanged = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens on the current project path, and only OK writes back, so cancelling
            // leaves ProjectDirPath unchanged.
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.SelectedPath = this.ViewModel.ProjectDirPath;
            dlg.Description = "请选择文件路径";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                this.ViewModel.ProjectDirPath = dlg.SelectedPath;
            }
        }

        private void Bnt_SelectLogPath(object sender, RoutedEventArgs e)
        {
            // Follows the same pattern as the project folder, for LocalLogPath.
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.SelectedPath = this.ViewModel.LocalLogPath;
            dlg.Description = "请选择文件路径";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                this.ViewModel.LocalLogPath = dlg.SelectedPath;
            }
        }

        private void btn_Confirm(object sender, RoutedEventArgs e)
        {
            // Asks only when a password is required, its length is not 32 and its MD5 differs from
            // CachePassword. A value of length 32 is taken as the stored form loaded by Init, so
            // an untouched field is not questioned. Example: the unchanged stored value gives
            // length 32 and no prompt, while typing abc gives length 3 and a prompt.
            if (ViewModel.RunnerExitNeedPassword &&
                ViewModel.RunnerExitPassword.Length != 32 &&
                Common.Helper.SafetyUtil.MD5(ViewModel.RunnerExitPassword, Encoding.UTF8) != ((SystemConfigViewModel)DataContext).CachePassword)
            {
                // The answer goes into CancelSavePassWord, which Save reads to choose between the
                // edited password and CachePassword. When no prompt runs, the flag keeps its
                // earlier value.
                ViewModel.CancelSavePassWord = ScadaWindowManager.AskQuestion("检测到密码已修改,是否保存?", null);
            }
            ViewModel.Save();
            // Raised after Save with a null sender and a true result so the host can close the
            // window.
            NotifyClose?.Invoke(null, new DialogResultEventArgs(true));
        }
        public MellariaWindowSetting CreateWindowSetting()
        {
            return new MellariaWindowSetting
            {
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Title = "全局配置",
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                Content = this,
            };
        }
        private void Opend(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hands the log folder path to Process.Start, and any exception it throws is shown
                // rather than escaping the click handler.
                System.Diagnostics.Process.Start(ViewModel.LocalLogPath);
            }
            catch (Exception ex)
            {
                ScadaWindowManager.ShowException(ex, null);
            }
        }
    }
}
