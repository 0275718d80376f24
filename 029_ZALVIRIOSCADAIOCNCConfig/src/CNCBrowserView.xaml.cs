/*
 * Lets the user pick a CNC variable for an IO tag. Init reaches the device through the tag's
 * parent list and, for a BaseCNCDevice, builds a CNCTreeViewModel from GetSystemPara. It hosts
 * that tree in Grid_Main and subscribes to its selection-change and double-click events. A
 * selection change only updates SelectVar. A double-click also writes the node's FullName into the
 * tag's Register and raises NotifyClose with true. CreateWindowSetting wraps this control in a
 * fixed-size window centred on screen, and the handlers do nothing until Init has attached the
 * tree.
 */
using ZALVIRIO.SCADA.IO.CNC.Fanuc.Focas;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using ZALVIRIO.SCADA.IO.CNC;

namespace ZALVIRIO.SCADA.IO.CNCConfig
{
    /// <summary>
    /// CNCBrowserView.xaml 的交互逻辑
    /// </summary>
    public partial class CNCBrowserView : UserControl, IRegisterBrowser, INotifyClose
    {
        public CNCBrowserView()
        {
            InitializeComponent();
        }

        public MellariaWindowSetting CreateWindowSetting()
        {
            MellariaWindowSetting windowSet = new MellariaWindowSetting()
            {
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Title = "机床变量浏览",
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                Content = this
            };
            return windowSet;
        }

        CustomTreeView _customTreeView;
        CNCTreeViewModel _treeViewModel;
        private IOTagViewModel IOTagViewModel { get; set; }
        public string SelectVar { get; set; }
        public string Result { get; set; }
        public string AccessLeveL { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Always returns true. If the tag's parent is not an IOTagListViewModel, or its device is
        /// not a BaseCNCDevice, no tree is added and only SelectVar is set.
        /// </summary>
        public bool Init(IOTagViewModel param, string str)
        {
            IOTagViewModel = param;
            IOTagListViewModel iotagList = IOTagViewModel.Parent as IOTagListViewModel;
            if (iotagList != null)
            {

                BaseCNCDevice dev = iotagList.Device as BaseCNCDevice;
                if (dev != null)
                {
                    _treeViewModel = new CNCTreeViewModel(dev.GetSystemPara() as List<string>);
                    _customTreeView = new CustomTreeView(_treeViewModel, true, false);
                    _customTreeView.DoubleClick += _customTreeView_DoubleClick;
                    _customTreeView.TreeViewSelectedItemChangeHandler += TreeViewChangeSelectedItem;
                    Grid_Main.Children.Add(_customTreeView);
                    // Preselects only when str is non-empty and GetTreeNode finds a node for it.
                    if (!String.IsNullOrEmpty(str) && _treeViewModel.GetTreeNode(str) != null)
                    {
                        _treeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(_treeViewModel, true);
                    }
                }
            }
            // Set after the tree is built, so str overwrites any FullName the selection handler
            // stored while the preselection above ran.
            SelectVar = str;
            return true;
        }

        private void _customTreeView_DoubleClick(object sender, EventArgs e)
        {
            if (sender != null)
            {
                CNCTreeViewModel viewModel = sender as CNCTreeViewModel;
                if (viewModel != null)
                {
                    SelectVar = viewModel.FullName;
                    IOTagViewModel.Register = SelectVar;
                    // The register is written to the tag before closing is requested; if nothing
                    // subscribes to NotifyClose, the dialog stays open.
                    NotifyClose?.Invoke(this, new DialogResultEventArgs(true));
                }
            }
        }


        void TreeViewChangeSelectedItem(object obj)
        {
            if(obj==null)
            {
                return;
            }
            // A non-null argument that is not a CNCTreeViewModel throws here, whereas the
            // double-click handler ignores such senders.
            CNCTreeViewModel viewModel = (CNCTreeViewModel)obj;
            SelectVar = viewModel.FullName;
        }
        public event EventHandler<DialogResultEventArgs> NotifyClose;
    }
}
