/*
 * Hosts the redundancy configuration module in the workbench. Init takes a RedundancyServer,
 * builds a ConfigViewModel over its settings and shows the panel selected in the tree. Changing
 * the tree selection swaps the bordered area between a communication view and a services view, and
 * the communication view's checkbox event is relayed to the services view model. Save writes
 * view-model edits into the settings before the server saves. Export copies the project folder and
 * rewrites the copy's settings so the copy acts as the partner node.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Helper.ZipHelper;
using ZALVIRIO.SCADA.RDDC;
using ZALVIRIO.SCADA.RDDC.Model;
using ZALVIRIO.SCADA.RDDCConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Workbench;
using Forms=System.Windows.Forms;

namespace ZALVIRIO.SCADA.RDDCConfig.View
{
    /// <summary>
    /// MainView.xaml 的交互逻辑
    /// </summary>
    public partial class MainView : BaseView, IView, IUIModule
    {
        /// <summary>
        /// Raised by the Save button and at the start of an export; the subscribers decide what
        /// saving involves.
        /// </summary>
        public event EventHandler NotifySave;

        private ConfigViewModel _configViewModel;
        private RedundancyServer _redundancyServer;

        public string Id { get; set; } = "ZALVIRIO.SCADA.RDDCConfig.View.MainView,ZALVIRIO.SCADA.RDDCConfig.dll";

        public string DisplayName { get; set; } = "冗余";

        public MainView()
        {
            InitializeComponent();
        }

        public void Save()
        {
            _configViewModel?.SaveModel();
            // SaveModel first copies edited values into redundancyServer.Settings, the object the
            // view models were built over. Only after that does the server save, so swapping these
            // two calls would persist the old values.
            _redundancyServer.Save();
        }

        public void Close()
        {
        }

        public void Init(params object[] paramers)
        {
            // Without a RedundancyServer as the first argument, nothing is bound, and tree
            // selection changes are then ignored (see the guard in
            // TreeViewItems_SelectedItemChanged).
            if (paramers == null || paramers.Length == 0)
                return;
            if (paramers[0] is RedundancyServer redundancyServer)
            {
                _redundancyServer = redundancyServer;
                _configViewModel = new ConfigViewModel(redundancyServer.Settings);
                _configViewModel.LoadModel();
                DataContext = _configViewModel;
                // Reads the tree's current selection so the matching panel appears at once.
                // Selection events raised before _configViewModel existed were dropped by the
                // guard below.
                ChangeDisplayBorder(Convert.ToString(((TreeViewItem)TreeViewItems.SelectedItem).Header));
            }
        }

        private void Btn_Save_OnClick(object sender, RoutedEventArgs e)
        {
            NotifySave?.Invoke(this, EventArgs.Empty);
        }

        private void TreeViewItems_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selections made before Init has built the view model are ignored, because both
            // panels need its child view models.
            if (_configViewModel == null)
                return;
            var newValue = e.NewValue as TreeViewItem;
            ChangeDisplayBorder(Convert.ToString(newValue.Header));
        }

        private void ChangeDisplayBorder(string header)
        {
            // Unsubscribe from the outgoing communication view before replacing it, so it no
            // longer holds a reference to this view's handler.
            if (MyBorder.Child is CommunicationView communicationView)
                communicationView.RddcEnabledChanged -= CommnunicationView_RddcEnabledChanged;
            // A header that matches neither case leaves the current panel in place.
            switch (header)
            {
                case "冗余通信":
                    // A new view is created on each selection, but it binds to the same child view
                    // model, so edits carry over between switches.
                    var view = new CommunicationView(_configViewModel.CommunicationViewModel);
                    view.RddcEnabledChanged += CommnunicationView_RddcEnabledChanged;
                    MyBorder.Child = view;
                    break;
                case "冗余服务":
                    var v = new ProvidedServicesView(_configViewModel.ProvidedServicesViewModel);
                    // The services panel is usable only while project redundancy is enabled. The
                    // flag is read each time the panel is built.
                    v.IsEnabled = _configViewModel.CommunicationViewModel.ProjectRddcEnabled;
                    MyBorder.Child = v;
                    break;
            }
        }

        private void CommnunicationView_RddcEnabledChanged(object sender, RddcEnabledEventArgs e)
        {
            // Only turning redundancy on reaches the services view model; turning it off changes
            // nothing here.
            if (e.Enabled)
            {
                _configViewModel.ProvidedServicesViewModel.SetIfNoServiceEnabled();
            }
        }

        /// <summary>
        /// Suffix appended to the project folder name for the exported partner project.
        /// </summary>
        internal const string RDDC_END_FLAG = "_RDDC";
        private void Export_OnClick(object sender, RoutedEventArgs e)
        {
            // Listeners get a chance to save before the copy, because the copy reads the project
            // files from disk.
            NotifySave?.Invoke(this, EventArgs.Empty);
            try
            {
                Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog()
                {
                    Description = "在选定的路径下生成当前工程的冗余工程",
                    RootFolder = Environment.SpecialFolder.Desktop,
                };
                if (dialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    var currentProject = ServerHostManager.GetCurrentProject();
                    var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(currentProject);
                    var sourceDir = Path.GetDirectoryName(currentProject);
                    // For a project at D:\Work\Plant\Plant.x with D:\Out chosen, the target is
                    // D:\Out\Plant_RDDC.
                    var targetDir = Path.Combine(dialog.SelectedPath, fileNameWithoutExtension + RDDC_END_FLAG);
                    // The export is refused when the target is the project's own folder. For
                    // example, a project at D:\Out\Plant_RDDC\Plant.x exported to D:\Out would
                    // overwrite itself.
                    if (targetDir == sourceDir)
                    {
                        ScadaWorkbenchManager.ShowMessage("导出工程的路径和当前工程路径一致，不符合要求");
                        return;
                    }

                    if (Directory.Exists(targetDir))
                    {
                        var deleteFiles = ScadaWorkbenchManager.AskQuestion($"目标文件夹已经存在，是否覆盖？{Environment.NewLine}{targetDir}");
                        if (deleteFiles)
                        {
                            // An existing target is deleted recursively only after the user
                            // confirms; declining ends the export.
                            Directory.Delete(targetDir, true);
                        }
                        else
                        {
                            return;
                        }
                    }

                    // The predicate is true only for the Runtime folder directly under the target;
                    // StreamCompress decides how that path is treated.
                    StreamCompress.CopySourceDirToTargetDir(sourceDir, targetDir, true, path => Path.Combine(targetDir, "Runtime") == path);


                    // Only the copied settings file is read and rewritten. The open project's
                    // settings stay as they are.
                    var rddcSettings = (RDDCSettings)JsonHelper.JsonDeserializeFromFile(Path.Combine(targetDir, _redundancyServer.FileName), typeof(RDDCSettings),
                        Encoding.UTF8);

                    //切换IP
                    var addressLocal = rddcSettings.Communication.Local;
                    // Local and remote endpoints are swapped, so the copy treats this machine as
                    // its remote partner.
                    rddcSettings.Communication.Local = rddcSettings.Communication.Remote;
                    rddcSettings.Communication.Remote = addressLocal;
                    // The exported copy is marked as not the default primary, which distinguishes
                    // the two nodes.
                    rddcSettings.ProvidedServices.DefaultPrimary = false;
                    JsonHelper.JsonSerializeToFile(rddcSettings, Path.Combine(targetDir, _redundancyServer.FileName), Encoding.UTF8);

                    // Opens Explorer with the new folder selected.
                    Process.Start("explorer.exe", "/select,\"" + targetDir + "\"");
                }
            }
            catch (Exception ex)
            {
                // A failure in the dialog, copy or JSON step is logged with its full stack trace
                // and shown to the user by message only.
                Common.Log.Logger.Warn(ex.ToString());
                ScadaWorkbenchManager.ShowMessage(ex.Message, "生成冗余工程失败");
            }
        }
    }
}
