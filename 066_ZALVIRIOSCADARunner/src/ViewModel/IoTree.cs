/*
 * Builds and searches a tree of TreeNodeBaseViewModel nodes from dot-separated paths such as
 * "A.B.C". The constructor creates every group path first. AddTreeNode then adds device paths, and
 * a node whose full path equals one of the device paths given to the constructor gets the device
 * icon. Lookups walk the path one segment per level from TreeViewNodes down through
 * ChildViewModels, and the same lookup keeps a node from being created twice.
 * ChangeTreeViewSelectedItemToNewTreeNode expands every ancestor of a node and can select it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    public class IoTree : NotifyPropertyChanged
    {
        /// <summary>
        /// Full display paths of the devices; used only to decide which new nodes get the device
        /// icon.
        /// </summary>
        private List<string> _devicesName;

        public List<string> GroupNames { get; set; }

        public ObservableCollection<TreeNodeBaseViewModel> TreeViewNodes
        {
            get { return _treeViewNodes; }
            set
            {
                if (_treeViewNodes != value)
                {
                    _treeViewNodes = value;
                    OnPropertyChanged("TreeViewNodes");
                }
            }
        }

        /// <summary>
        /// Starts empty, so lookups before any node exists return null.
        /// </summary>
        private ObservableCollection<TreeNodeBaseViewModel> _treeViewNodes = new ObservableCollection<TreeNodeBaseViewModel>();

        public IoTree(List<string> groupNames,List<string> devicesName)
        {
            _devicesName = devicesName;
            GroupNames = groupNames;
            CreateTree();
        }

        /// <summary>
        /// 初始化树
        /// </summary>
        private void CreateTree()
        {
            // With no group paths the tree stays empty until AddTreeNode is called.
            if (GroupNames == null || GroupNames.Count <= 0) return;

            foreach(var name in GroupNames)
            {
                CreateTreeNodeWithGroupName(name);
            }
        }

        /// <summary>
        /// 新增设备，在树上进行显示
        /// </summary>
        /// <param name="device"></param>
        public void AddTreeNode(string fullPathToRootName,BaseDevice device)
        {
            CreateTreeNodeWithGroupName(fullPathToRootName, device.Description);
        }


        /// <summary>
        /// 新建TreeNode并进行分层处理 并且添加到TreeViewNodes中
        /// </summary>
        /// <param name="groupName"></param>
        private void CreateTreeNodeWithGroupName(string groupName, string description = null)
        {
            // Blank or whitespace paths add nothing.
            if (string.IsNullOrEmpty(groupName) || string.IsNullOrWhiteSpace(groupName)) return;

            var arrSplitGroupName = groupName.Split('.');           //A.B.C 根据.区分层次结构后的数组
            if (arrSplitGroupName.Length == 0) return;

            // Worked example for "A.B.C": the loop checks "A", then "A.B", then "A.B.C", and
            // creates only the missing ones, each under the node of the path before it.
            for (int i = 0; i < arrSplitGroupName.Length; i++)
            {
                var preNodeName = string.Join(".",arrSplitGroupName,0, i);         //上一节点的完整层次路径
                var curNodeName = arrSplitGroupName[i];                            //当前节点
                var rootNodeName = "";                                             //当前节点的完整层次路径
                // At the first level the parent path is empty, so the node's own path is just its
                // name.
                if (preNodeName == "")
                {
                    rootNodeName = curNodeName;
                }
                else
                {
                    rootNodeName = preNodeName + "." + curNodeName;
                }
                TreeNodeBaseViewModel newTreeNode = null;
                if (GetTreeNodeWithFullPathNameToRoot(TreeViewNodes, rootNodeName.Split('.'), 0) == null)     //TreeViewNodes里面不存在
                {
                    // GroupName is the whole path being added, not only the part up to this node,
                    // so each node keeps the path that first created it.
                    newTreeNode = new TreeNodeBaseViewModel() { Name = curNodeName, GroupName = groupName };
                    // For the first level the split gives a single empty segment, which matches no
                    // named node, so the new node goes to the root list.
                    TreeNodeBaseViewModel preTreeNode = GetTreeNodeWithFullPathNameToRoot(TreeViewNodes, preNodeName.Split('.'), 0);

                    if (preTreeNode != null) //如果上一节点存在
                    {
                        for(int j=0;j< _devicesName.Count;j++)
                        {
                            // The parent's path plus this node's name is the new node's full path;
                            // a match with a device path switches its icon to the device logo.
                            // Root-level nodes never reach this check.
                            if(preTreeNode.GetFullPathNameToRoot() + "." + newTreeNode.Name== _devicesName[j])
                            {
                                newTreeNode.LogoPath = newTreeNode.DevLogo;
                                break;
                            }
                        }
                        preTreeNode.AddChildNode(newTreeNode);
                    }
                    else //不存在就新加一层
                    {
                        TreeViewNodes.Add(newTreeNode);
                        // Root nodes open expanded; setting IsExpanded also switches a group node
                        // to the open-folder icon.
                        newTreeNode.IsExpanded = true;
                    }
                }
            }
        }

        /// <summary>
        /// 添加完新TreeNode以后 把新TreeNode显示在TreeView最下面 并且滑动scrollviewer
        /// </summary>
        /// <param name="newTreeNode"></param>
        public void ChangeTreeViewSelectedItemToNewTreeNode(TreeNodeBaseViewModel newTreeNode, bool isLastNode)
        {
            // Nothing happens for a null node, such as a failed path lookup.
            if (newTreeNode == null) return;

            if (newTreeNode.ParentNode == null) newTreeNode.IsExpanded = true;
            else
            {
                // Recursing with false expands each ancestor up to the root while only the node
                // first passed in gets IsSelected.
                var parentNode = newTreeNode.ParentNode;
                parentNode.IsExpanded = true;
                ChangeTreeViewSelectedItemToNewTreeNode(parentNode, false);
            }
            if (isLastNode)
            {
                newTreeNode.IsSelected = true;     //只需要最后一个是selected
            }
        }


        /// <summary>
        /// 根据一个层次路径来获取一个TreeNode
        /// </summary>
        /// <param name="treeViewNodes"></param>
        /// <param name="arrSplitGroupName"></param>
        /// <param name="treeLevel"></param>
        /// <returns></returns>
        public TreeNodeBaseViewModel GetTreeNodeWithFullPathNameToRoot(ObservableCollection<TreeNodeBaseViewModel> treeViewNodes, string[] arrSplitGroupName, int treeLevel)
        {           
            // Returns null for an empty node list, an empty path or a negative level.
            if (treeViewNodes == null || treeViewNodes.Count <= 0 || arrSplitGroupName.Length == 0 || treeLevel < 0)
            {
                return null;
            }
            TreeNodeBaseViewModel treeNode = null;
            try
            {
                foreach (var node in treeViewNodes)
                {
                    // The first sibling whose name equals this level's segment decides the result.
                    // At the last segment that sibling is returned; otherwise the search goes one
                    // level down into its children and the siblings after it are not tried.
                    if (node.Name == arrSplitGroupName[treeLevel] && (arrSplitGroupName.Length - 1) == treeLevel)  //找到完全符合的treenode
                    {
                        treeNode = node;
                        break;
                    }

                    else if (node.Name == arrSplitGroupName[treeLevel] && (arrSplitGroupName.Length - 1) != treeLevel)//说明匹配这一层成功 继续往下一层匹配
                    {
                        treeLevel++;
                        treeNode = GetTreeNodeWithFullPathNameToRoot(node.ChildViewModels, arrSplitGroupName, treeLevel);

                        break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return treeNode;
        }
    }
}
