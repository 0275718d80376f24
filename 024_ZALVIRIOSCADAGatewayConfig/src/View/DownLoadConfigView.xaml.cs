/*
 * Builds the content of a project download dialog. The user chooses a project folder through one
 * of four radio buttons: current project, default project, folder chooser or project list. The
 * choice lands in the view model's FilePath, which Confirm copies to this control's FilePath for
 * the caller. The constructor disables options whose source is empty and checks the first
 * available one in that order, falling back to the folder chooser. Checking a button sets FilePath
 * where it can and switches the folder button and list box through ButtonEnable and EnableCombox.
 * CreateWindowSetting wraps this control in a fixed-size, centred window.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Media.Effects;
using System.IO;
using System.Windows.Forms;
using ZALVIRIO.SCADA.Gateway;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// DownLoadConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class DownLoadConfigView : System.Windows.Controls.UserControl
    {       
        public string FilePath { get; set; }
        public DownLoadInfosViewModel ViewModel { get; set; }
        /// <summary>
        /// Starts at the gateway output base folder and is replaced by each folder picked, so the
        /// next browse dialog opens there.
        /// </summary>
        private string _lastSelectedPath = GatewayService.Str_OutputBaseDir;
        public DownLoadConfigView()
        {
            InitializeComponent();
            ViewModel = new DownLoadInfosViewModel();
            this.DataContext = this.ViewModel;
            // Enabling runs before checking, so the checked button is always one that stays
            // enabled.
            InitRadioEnable();
            InitRadioCheck();
        }
        /// <summary>
        /// 根据路径使能和默认工程路径的启用
        /// </summary>
        private void InitRadioEnable()
        {
            // The view model always adds both keys, so these lookups do not throw. An empty folder
            // means that project is missing.
            if (string.IsNullOrEmpty(ViewModel.ProjectAndPath["当前工程"]))
            {
                Current.IsEnabled = false;
            }
            if (string.IsNullOrEmpty(ViewModel.ProjectAndPath["默认工程"]))
            {
                Defalut.IsEnabled = false;
            }
            if (ViewModel.ProjectCollection.Count == 0)
            {
                List.IsEnabled = false;
            }
        }

        /// <summary>
        /// 根据路径处理RadioButton选中
        /// </summary>
        private void InitRadioCheck()
        {
            if (!string.IsNullOrEmpty(ViewModel.ProjectAndPath["当前工程"]))
            {
                Current.IsChecked = true;
                return;
            }
            if (!string.IsNullOrEmpty(ViewModel.ProjectAndPath["默认工程"]))
            {
                Defalut.IsChecked = true;
                return;
            }
            if (ViewModel.ProjectCollection.Count != 0)
            {
                List.IsChecked = true;
                return;
            }
            // With no project known, only manual folder selection is left.
            FileSelect.IsChecked = true;
        }
        public MellariaWindowSetting CreateWindowSetting()
        {
            return new MellariaWindowSetting()
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Title = "工程下载",
                Height = 240,
                Width = 385,
                Content = this
            };
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {

        }

        private void Confirm(object sender, RoutedEventArgs e)
        {
            // Only copies the chosen folder. Cancel does nothing, so FilePath keeps its previous
            // value, which is null unless Confirm ran before.
            FilePath = ViewModel.FilePath;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var result = GetPath("请选择要写入的工程文件所在的文件夹");

            // An empty result means the browse dialog was cancelled.
            if (string.IsNullOrEmpty(result))
            {
                return;
            }
            if (!Directory.Exists(result))
            {
                ScadaWindowManager.ShowMessage("工程文件夹为空或不存在！", null);
                return;
            }
            // A folder counts as a project only if a file directly inside it, not in subfolders,
            // ends with ".sproj".
            var xmlFile = Directory.GetFiles(result).FirstOrDefault(s => s.EndsWith(".sproj"));
            if (xmlFile == null)
            {
                ScadaWindowManager.ShowMessage("该工程文件夹不存在工程文件！", null);
                return;
            }
            // The folder, not the project file, becomes the download path.
            ViewModel.FilePath = result;

        }


        private string GetPath(string describTion)
        {
            var folder = new FolderBrowserDialog()
            {
                SelectedPath = _lastSelectedPath,
                Description = describTion
            };
            if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Stores the pick as the start folder for the next dialog and returns it in one
                // step.
                return _lastSelectedPath = folder.SelectedPath;
            }
            return string.Empty;
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var obj = sender as System.Windows.Controls.RadioButton;
            if (obj == null)
            {
                return;
            }
            // Matches on the button's Content text, so the labels in the markup must equal these
            // strings; the first two must also match the ProjectAndPath keys.
            switch (obj.Content as string)
            {
                case "当前工程":
                    {
                        ViewModel.FilePath = ViewModel.ProjectAndPath["当前工程"];
                        ViewModel.ButtonEnable = false;
                        ViewModel.EnableCombox = false;
                    }
                    break;
                case "默认工程":
                    {
                        ViewModel.FilePath = ViewModel.ProjectAndPath["默认工程"];
                        ViewModel.ButtonEnable = false;
                        ViewModel.EnableCombox = false;
                    }
                    break;
                case "文件选择":
                    {
                        // FilePath is kept until a folder is picked with the button.
                        ViewModel.ButtonEnable = true;
                        ViewModel.EnableCombox = false;
                    }
                    break;
                case "工程列表":
                    {
                        // FilePath changes only when the list selection changes, so re-checking
                        // this button keeps the path set by the previous choice.
                        ViewModel.EnableCombox = true;
                        ViewModel.ButtonEnable = false;
                    }
                    break;
            }         
        }

        private void Combox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox combobox = sender as System.Windows.Controls.ComboBox;

            if (combobox != null)
            {
                // Items that are not ProInfo entries leave FilePath unchanged.
                var select = combobox.SelectedItem as ProInfo;
                if (select != null)
                {
                    ViewModel.FilePath = select.FilePath;
                }
            }
        }
    }
}
