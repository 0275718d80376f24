/*
 * Builds and saves the program-group tree of a ProgramServer. LoadModel creates a server node
 * holding a fixed root node for the server's ProgramGroup, then recursively adds a node for each
 * nested group in collection order. SaveModel walks the tree back. It saves the root node, points
 * the server at the root's group, rebuilds each group's ProgramGroups list from the child nodes,
 * and then calls ProgramServer.Save and clears IsModify. Saving relies on the root being the first
 * child of CustomTreeViewModel.
 */
using System;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Program;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ProgramConfig.ViewModel
{
    /// <summary>
    /// 程序服务器
    /// </summary>
    public class ProgramServerViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        public ProgramServer ProgramServer { get; set; }
        public ProgramInfoTreeNode CustomTreeViewModel { get; set; }

        protected override bool IsModelMap { get; set; } = true;

        public ProgramServerViewModel(ProgramServer programServer)
        {
            ProgramServer = programServer;
            LoadModel();
        }

        /// <summary>
        /// 初始化程序服务器，加载程序服务器下的程序组
        /// </summary>
        public override void LoadModel()
        {
            // Without a root group no tree is built, and CustomTreeViewModel stays null, so
            // SaveModel then saves the server without a tree.
            if (ProgramServer.ProgramGroup == null)
            {
                Logger.Info("ProgramGroup is Null");
                return;
            }
            CustomTreeViewModel = new ProgramInfoTreeNode(ProgramServer);
            // The root node shows the display name "Program" and cannot be renamed, deleted or
            // given sibling nodes, so it always stays the single first child that SaveModel reads.
            ProgramInfoTreeNode rootNode = new ProgramInfoTreeNode(ProgramServer.ProgramGroup) { AllowAddSameLevelNode = false, AllowReName = false, AllowDelete = false, EnableDisplayName = true, DisplayName = "Program" };
            //  创建treeNode树形结构
            RecursionCreateTree(rootNode, ProgramServer.ProgramGroup.ProgramGroups);
            // Nested nodes are built before the root joins the tree, so the whole hierarchy is in
            // place when the root is selected.
            CustomTreeViewModel.AddChild(rootNode);
            CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(rootNode, true);
            AddChild(CustomTreeViewModel);
        }

        /// <summary>
        /// 递归创建树形结构
        /// </summary>
        /// <param name="treeNodeViewModel"></param>
        /// <param name="programGroups"></param>
        private void RecursionCreateTree(ProgramInfoTreeNode treeNodeViewModel, ObjectCollection<ProgramGroup, ProgramGroup> programGroups)
        {
            if (treeNodeViewModel == null)
            {
                return;
            }
            if (programGroups == null || programGroups.Count <= 0)
            {
                return;
            }
            foreach (var item in programGroups)
            {
                // Each node's constructor also builds the program grid for its group.
                ProgramInfoTreeNode programInfoTreeNode = new ProgramInfoTreeNode(item);
                treeNodeViewModel.AddChild(programInfoTreeNode);
                // Recursion depth follows group nesting. For example, root > A > B gives the root
                // a child A, and A a child B.
                if (item.ProgramGroups?.Count > 0)
                {
                    RecursionCreateTree(programInfoTreeNode, item.ProgramGroups);
                }
            }
        }

        /// <summary>
        /// 保存程序服务器数据
        /// </summary>
        public override void SaveModel()
        {
            if (CustomTreeViewModel == null)
            {
                ProgramServer?.Save();
                IsModify = false;
                return;
            }
            // Saving the root writes its program rows and node name into its ProgramGroup before
            // the nested groups are rebuilt.
            CustomTreeViewModel.ChildViewModels[0].SaveModel();

            // The server's ProgramGroup becomes the root node's Model, which is the group object
            // the tree was loaded from.
            ProgramServer.ProgramGroup = CustomTreeViewModel.ChildViewModels[0].Model as ProgramGroup;
            RecursionSaveTree(ProgramServer.ProgramGroup, CustomTreeViewModel.ChildViewModels[0].ChildViewModels);
            ProgramServer?.Save();
            IsModify = false;
        }

        /// <summary>
        /// 保存树中数据
        /// </summary>
        /// <param name="programGroup"></param>
        /// <param name="childViewModels"></param>
        private void RecursionSaveTree(ProgramGroup programGroup, System.Collections.ObjectModel.ObservableCollection<TreeNodeBaseViewModel> childViewModels)
        {
            if (programGroup == null)
            {
                return;
            }
            if (childViewModels == null || childViewModels.Count <= 0)
            {
                // A node with no children empties its group's nested list, so groups deleted in
                // the tree are also removed from the model.
                programGroup.ProgramGroups.Clear();
                return;
            }
            // The list is rebuilt from the child nodes, so saved order and membership match the
            // tree exactly.
            programGroup.ProgramGroups.Clear();
            foreach (var item in childViewModels)
            {
                item.SaveModel();
                var ioGroup = item.Model as ProgramGroup;
                programGroup?.ProgramGroups.Add(ioGroup);
                // The method also recurses when the node has no children but its group still lists
                // nested groups, so that group's stale list is cleared by the empty-children
                // branch.
                if (item.ChildViewModels?.Count > 0 || ioGroup?.ProgramGroups?.Count > 0)
                {
                    RecursionSaveTree(ioGroup, item.ChildViewModels);
                }
            }
        }
    }
}
