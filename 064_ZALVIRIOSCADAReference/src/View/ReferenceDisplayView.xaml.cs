/*
 * Shows, as an expandable tree, where one object is referenced. Display asks the reference-access
 * service for the RefValue list of the first given path, and Render rebuilds the tree from
 * scratch. Render makes two passes: the first turns each referencing property's dotted FullName
 * into a chain of RefGroup nodes, and the second hangs one highlighted leaf per RefValue under its
 * property's node. The finished RefGroup forest is mirrored depth-first into
 * ReferenceTreeNodeViewModel nodes and shown in a new CustomTreeView that replaces grid_tree's
 * content.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Reference.ViewModel;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ZALVIRIO.SCADA.Reference.View
{
    public partial class ReferenceDisplayView : UserControl,IReferenceView
    {
        /// <summary>
        /// Last paths passed to Display; it is stored before the visibility check, so it is set
        /// even when nothing is rendered.
        /// </summary>
        private string[] _cachePath;
        public ReferenceTreeNodeViewModel TreeViewModel { get; set; }
        /// <summary>
        /// Every group created in the current Render, keyed by its dotted full name; a child uses
        /// it to find its parent, and the leaf pass uses it to find its property node.
        /// </summary>
        private Dictionary<string, RefGroup> _dicRefGroups { get; set; } = new Dictionary<string, RefGroup>();
        private List<RefGroup> _rootRefGroups { get; set; } = new List<RefGroup>();
        public ReferenceDisplayView()
        {
            InitializeComponent();
            IsVisibleChanged += ReferenceDisplayView_IsVisibleChanged;
        }

        private void ReferenceDisplayView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public void Display(params string[] fullPath)
        {
            // Without a loaded project nothing happens, and _cachePath keeps its previous value.
            if (ServerHostManager.GetServerHost()?.Project == null)
            {
                return;
            }
            _cachePath = fullPath;
            if (fullPath == null || fullPath.Length == 0 || Visibility != Visibility.Visible)
            {
                return;
            }
            // Only the first path is looked up; any further ones are only kept in _cachePath.
            string fp = fullPath[0];
            List<RefValue> refValues = ScadaWindowManager.GetInstance<IReferenceAccess>()?.GetRefObjects(fp);
            Render(refValues);
        }

        private void Render(List<RefValue> refValues)
        {
            // Clearing comes first, so a null or empty list leaves an empty tree rather than the
            // previous result.
            grid_tree.Children.Clear();
            _dicRefGroups?.Clear();
            _rootRefGroups?.Clear();

            if (refValues == null || refValues.Count <= 0)
            {
                return;
            }
            // This pass must finish before the next one, because the leaf pass looks each FullName
            // up in _dicRefGroups with the indexer.
            foreach (var rfv in refValues)
            {
                GetRefGroup(rfv.RefProperty.FullName, rfv);
            }
            foreach (var rfv in refValues)
            {
                // The leaf label is RowValue:RowIndex,ColumnIndex; for example, RowValue "x",
                // RowIndex 3 and ColumnIndex 5 give "x:3,5" under the node for the property's
                // FullName.
                GetRefGroup(rfv.RefProperty.FullName, string.Format("{0}:{1},{2}", rfv.RowValue, rfv.RowIndex, rfv.ColumnIndex), rfv);
            }
            TreeViewModel = new ReferenceTreeNodeViewModel();
            foreach (RefGroup item in _rootRefGroups)
            {
                ReferenceTreeNodeViewModel treeNodeVM = new ReferenceTreeNodeViewModel(item);
                TreeViewModel.AddChild(treeNodeVM);
                RecursionCreateTree(treeNodeVM, item.ChildGroups);
            }

            grid_tree.Children.Add(new ZALVIRIO.SCADA.UICommon.View.CustomTreeView(TreeViewModel, true, false));
        }
        /// <summary>
        /// Walks the dotted path prefix by prefix: for "A.B.C" it visits "A", "A.B" and "A.B.C",
        /// and creates each missing group with this refValue under its parent. A group that already
        /// exists is left as it is, so it keeps the RefValue of the first entry that reached it.
        /// </summary>
        private void GetRefGroup(string fullPathName, RefValue refValue)
        {
            if (fullPathName == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(fullPathName))
            {
                return;
            }
            string[] groups = fullPathName.Split('.');
            if (groups.Length == 0)
            {
                return;
            }
            for (int i = 0; i < groups.Length; i++)
            {
                string name = groups[i];
                string thisFullName = string.Join(".", groups, 0, i + 1);
                // This is empty at the first segment; for later segments it names the group
                // created or found in the previous iteration, so the parent lookup below succeeds.
                string parentFullName = string.Join(".", groups, 0, i);
                if (!_dicRefGroups.ContainsKey(thisFullName))
                {
                    RefGroup group = new RefGroup(refValue)
                    {
                        Name = name,
                        FullName = thisFullName
                    };
                    _dicRefGroups.Add(thisFullName, group);
                    // Only at the first segment does the full name equal the segment name, because
                    // later full names contain a dot, so that group becomes a root.
                    if (name == thisFullName)
                    {
                        _rootRefGroups.Add(group);
                    }
                    else
                    {
                        _dicRefGroups[parentFullName].ChildGroups.Add(group);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new highlighted leaf on every call without checking for duplicates, so two
        /// identical RefValues give two leaves.
        /// </summary>
        private void GetRefGroup(string parentFullPathName, string name, RefValue refValue)
        {
            RefGroup parentGroup = _dicRefGroups[parentFullPathName];
            RefGroup thrdGroup = new RefGroup(refValue)
            {
                Name = name,
                FullName = parentFullPathName + "." + name,
                EnableHighlight = true,
            };

            parentGroup.ChildGroups.Add(thrdGroup);
        }

        /// <summary>
        /// Recurses to the depth of the RefGroup tree and gives each group one view-model node, in
        /// the same child order.
        /// </summary>
        private void RecursionCreateTree(ReferenceTreeNodeViewModel parentTreeNode, List<RefGroup> childGroups)
        {
            if (parentTreeNode == null)
            {
                return;
            }
            if (childGroups == null || childGroups.Count <= 0)
            {
                return;
            }
            foreach (RefGroup item in childGroups)
            {
                ReferenceTreeNodeViewModel treeNodeVM = new ReferenceTreeNodeViewModel(item);
                parentTreeNode.AddChild(treeNodeVM);
                if (item.ChildGroups?.Count>0)
                {
                    RecursionCreateTree(treeNodeVM, item.ChildGroups);
                }
            }
        }

    }
}
