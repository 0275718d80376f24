/*
 * Dialog content that previews which references a rename touches. When several objects are
 * involved, DisplayReNameInfluence fills a left tree of RenameGroupTreeNodeViewModel nodes, and
 * selecting one of them drives the ReferenceDisplayView on the right. Otherwise it shows the
 * renamed object's references directly. CreateWindowSetting wraps the control in a fixed-size,
 * centred, non-resizable window.
 */
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Reference.ViewModel;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.Reference.View
{
    /// <summary>
    /// RenameInfluenceView.xaml 的交互逻辑
    /// </summary>
    public partial class RenameInfluenceView : UserControl,IReferenceRenameView
    {
        private CustomTreeView _leftTreeView { get; set; }
        private ReferenceDisplayView _rightTreeView { get; set; }

        public RenameInfluenceView()
        {
            InitializeComponent();
           // The left tree starts without data, and SetDataContext fills it later; after that, its
           // selection event is what changes the right pane.
           _leftTreeView = new CustomTreeView(null,false,false);
            _leftTreeView.TreeViewSelectedItemChangeHandler += new CustomTreeView.Handler(LeftTreeViewChangeSelectedItem);

            _rightTreeView = new ReferenceDisplayView();

            LeftGroupTreeGrid.Children.Add(_leftTreeView);
            RightRefTree.Children.Add(_rightTreeView);
        }

        public void DisplayReNameInfluence(string renameFullName, Dictionary<string, IRefObject> objRefInfos)
        {
            // When the dictionary holds only the renamed object there is nothing to choose from,
            // so the left tree is hidden and that object's references are shown at once.
            if (objRefInfos.Count == 1 && objRefInfos.ContainsKey(renameFullName))
            {
                LeftGroupTree.Visibility = Visibility.Collapsed;
                _rightTreeView.Display(renameFullName);
            }
            else
            {
                LeftGroupTree.Visibility = Visibility.Visible;
                RenameGroupTreeNodeViewModel renameVM = new RenameGroupTreeNodeViewModel(renameFullName, objRefInfos);
                _leftTreeView.SetDataContext(renameVM);
            }
        }

        private void LeftTreeViewChangeSelectedItem(object obj)
        {
            if (obj == null)
            {
                return;
            }
            // Selections of any other node type are ignored and leave the right pane unchanged.
            RenameGroupTreeNodeViewModel renameTv = obj as RenameGroupTreeNodeViewModel;
            if (renameTv == null)
            {
                return;
            }
            _rightTreeView.Display(renameTv.RealFullname);
            RightRefTree.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Returns window settings with this control as the content, at a fixed size of 550 by 450.
        /// </summary>
        public MellariaWindowSetting CreateWindowSetting(string title, bool isModify)
        {
            return new MellariaWindowSetting()
            {
                ResizeMode = ResizeMode.NoResize,
                Title = title,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Width = 550,
                Height = 450,
                Content = this
            };
        }

        public MellariaWindowSetting GetMellariaWindowSetting()
        {
            return CreateWindowSetting("预览更改-重命名", false);
        }
    }
}
