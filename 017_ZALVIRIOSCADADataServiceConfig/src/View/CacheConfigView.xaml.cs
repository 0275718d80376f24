/*
 * Dialog for the cache settings. The folder path is edited in a text box, and two property editors
 * are generated from the view model. The folder picker turns paths inside the project directory
 * into relative paths. Save copies the text box into the view model, persists it and sets isSave,
 * so the caller can tell whether the dialog was saved.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.DataServiceConfig.View {
    /// <summary>
    ///     CacheConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class CacheConfigView : BaseView {
        private readonly CacheConfigViewModel _cacheConfigViewModel;
        public object PositionTextBox { get; private set; }
        public bool isSave;

        public CacheConfigView(CacheConfigViewModel cacheConfigView) {
            _cacheConfigViewModel = cacheConfigView;
            DataContext = _cacheConfigViewModel;
            // The text box only exists after InitializeComponent, so the path is copied in
            // afterwards.
            InitializeComponent();
            Txt_FilePath.Text = _cacheConfigViewModel.CacheFilePath;
            Init();
        }

        private void Init() {
            // Each AutoView is bound to the same view model and is given one property name, so
            // each grid hosts a separate editor.
            Grid_1.Children.Add(new AutoView(_cacheConfigViewModel, 1, System.Windows.Controls.Orientation.Vertical, new[] {"BrokeDataMode"}));
            Grid_2.Children.Add(new AutoView(_cacheConfigViewModel, 1, System.Windows.Controls.Orientation.Vertical, new[] {"PersistenceTime"}));
        }

        #region

        public MellariaWindowSetting CreateWindowSetting(string title) {
            return new MellariaWindowSetting {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Height = 300,
                Width = 503,
                ShowInTaskbar = false,
                Title = title,
                Content = this
            };
        }

        #endregion

        private void Btn_SeletedPath_Click(object sender, RoutedEventArgs e) {
            //创建并配置
            var dialog = new FolderBrowserDialog {
                SelectedPath = Txt_FilePath.Text
            };
            if (dialog.ShowDialog() == DialogResult.OK) {
                var project = ServerHostManager.GetServerHost().Project;
                //工程目录
                var projectPath = project.ProjectDir.EndsWith("\\") ? project.ProjectDir : project.ProjectDir + "\\";
                var selectedPath = dialog.SelectedPath;
                //判断路径是否以工程目录开头，若是，就剔除该路径
                if (selectedPath.StartsWith(projectPath))
                    selectedPath = selectedPath.Substring(projectPath.Length);
                Txt_FilePath.Text = selectedPath;
            }
        }

        private void Btn_Save_Click(object sender, RoutedEventArgs e) {
            // The flag is set before saving, so it reads true even if SaveModel throws.
            isSave = true;
            _cacheConfigViewModel.CacheFilePath = Txt_FilePath.Text;
            _cacheConfigViewModel.SaveModel();
        }

        /// <summary>
        ///     清空缓存文件路径
        /// </summary>
        private void Btn_DeletedPath_Click(object sender, RoutedEventArgs e) {
            // Clearing only changes the text box; the view model is updated on Save.
            Txt_FilePath.Text = "";
        }
    }
}
