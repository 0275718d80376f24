/*
 * Tree node for an HMI folder, or for the server root. Folder nodes mirror an HMIFolder and its
 * on-disk directory. Adding, renaming and deleting nodes update the model lists and create, move
 * or delete directories and SVG files at once. Pages under a folder are also removed from
 * HMIMainViewModel's set of open pages when the folder is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.HMI;
using ZALVIRIO.SCADA.HMI.Common;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.HMIConfig.ViewModel
{
    public class HMITreeNodeGroupViewModel : TreeNodeBaseViewModel
    {
        private HMIServer _hmiServer;
        private HMIFolder _hmiFolder;
        private HMIMainViewModel _mainViewModel;
        protected override bool IsModelMap { get; set; } = true;
        /// <summary>
        /// The root constructor does not call LoadModel and adds no context menu.
        /// </summary>
        public HMITreeNodeGroupViewModel(HMIServer hmiServer, HMIMainViewModel mainViewModel)
        {
            Model = _hmiServer = hmiServer;
            _mainViewModel = mainViewModel;
            this.InitTree();
        }
        /// <summary>
        /// Builds the whole subtree through LoadModel, then adds the context menu entries.
        /// AllowMove is true while the entries are added and false afterwards.
        /// </summary>
        public HMITreeNodeGroupViewModel(HMIFolder hmiFolder, HMIMainViewModel mainViewModel)
        {
            Model = _hmiFolder = hmiFolder;
            _mainViewModel = mainViewModel;
            this.LoadModel();
            AllowMove = true;
            // 右键菜单
            this.ContextMenu?.Clear();
            AddContextMenu("添加画面", IconType.View, new DelegateCommand(AddView), CanExecuteAddView);
            AddContext_AddChildNode();
            AddContext_AddSameLevelNode();
            AddContext_ReName();
            AddContext_DeleteCurrentNode();
            AllowMove = false;
        }

        public bool CanExecuteAddView()
        {
            return AllowAddSubNode;
        }

        #region 添加HMI画面
        /// <summary>
        /// Adds a new .svg file to this folder's model, adds an editing node named from the "View"
        /// default, and selects that node. Save(null) then writes an empty file to disk at once. On
        /// failure the error is logged and shown, and null is returned.
        /// </summary>
        public object AddView(params object[] parameters)
        {
            try
            {
                NewGroupDefaultName = "View";
                var hmifile = new HMIFile("", ".svg")
                {
                    Parent = _hmiFolder
                };
                _hmiFolder.SubFiles.Add(hmifile);
                var viewModel = new HMITreeNodeViewModel(hmifile);
                if (viewModel is null)
                    return null;
                viewModel.IsEditing = true;
                viewModel.Parent = this;
                viewModel.Name = viewModel.GetNewGroupName(NewGroupDefaultName);
                AddChild(viewModel);
                ChangeTreeViewSelectedItemToNewTreeNode(viewModel, true);
                DataCollection?.SetSelfAndChildrenState(ObjectStatus.New);
                (viewModel as HMITreeNodeViewModel).Save(null);
                IsModify = true;
                return viewModel;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex);
            }
            return null;
        }
        #endregion
        private void InitTree()
        {
        }

        /// <summary>
        /// Adds the new HMIFolder to this folder's SubFolders before the node exists, so the model
        /// already contains the folder.
        /// </summary>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            var hmifolder1 = new HMIFolder("")
            {
                Parent = _hmiFolder
            };
            _hmiFolder.SubFolders.Add(hmifolder1);
            return new HMITreeNodeGroupViewModel(hmifolder1, _mainViewModel);
        }

        public override object AddChildNode(params object[] parameters)
        {
            NewGroupDefaultName = "folder";
            try
            {
                var viewModel = CreateTreeNodeViewModel();
                if (viewModel is null)
                    return null;
                viewModel.IsEditing = true;
                viewModel.Parent = this;
                viewModel.Name = viewModel.GetNewGroupName(NewGroupDefaultName);
                // Counts the leading group children, so the new folder goes after the existing
                // folders and before any pages. For example, children [folder, folder, page] give
                // index 2.
                int index = 0;
                if (ChildViewModels.Count > 0)
                {
                    foreach (var childViewModelsChildViewModel in ChildViewModels)
                    {
                        if (childViewModelsChildViewModel is HMITreeNodeGroupViewModel == false)
                            break;
                        index++;
                    }
                }
                InsertChild(index, viewModel);
                ChangeTreeViewSelectedItemToNewTreeNode(viewModel, true);
                DataCollection?.SetSelfAndChildrenState(ObjectStatus.New);
                (viewModel as HMITreeNodeGroupViewModel).SaveFolder();
                IsModify = true;
                return viewModel;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public override object AddSameLevelNode(params object[] parameters)
        {
            NewGroupDefaultName = "folder";
            var result = base.AddSameLevelNode(parameters);
            this.IsModify = false;
            return result;
        }
        /// <summary>
        /// 删除当前画面目录
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object DeleteCurrentNode(params object[] parameters)
        {
            var path = _hmiFolder.FullPath;
            // The path is read before base removal, and the directory is then deleted recursively,
            // taking every page file inside with it.
            var result = base.DeleteCurrentNode(this.Parent);
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            this.IsModify = true;
            return result;
        }
        /// <summary>
        /// FolderName is set from the node name so FullPath points at the current name. Any
        /// existing directory there is removed and then created again.
        /// </summary>
        public void SaveFolder()
        {
            _hmiFolder.FolderName = this.Name;
            if (Directory.Exists(_hmiFolder.FullPath))
            {
                Directory.Delete(_hmiFolder.FullPath);
            }
            _hmiFolder.FolderName = this.Name;
            var path = _hmiFolder.FullPath;
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Subfolders are added before files; AddChildNode relies on this order to keep folders
        /// ahead of pages.
        /// </summary>
        public override void LoadModel()
        {
            if (_hmiFolder == null)
                return;
            this.Name = _hmiFolder.FolderName;
            foreach (var subFolder in _hmiFolder.SubFolders)
            {
                AddChild(new HMITreeNodeGroupViewModel(subFolder, _mainViewModel));
            }
            foreach (var subFile in _hmiFolder.SubFiles)
            {
                AddChild(new HMITreeNodeViewModel(subFile));
            }
            IsModify = false;
        }

        public override void SaveModel()
        {
            //脚本页面的管理自己的加载保存
            IsModify = false;

        }

        /// <summary>
        /// The old path is read before FolderName changes, because FullPath is built from the name;
        /// an unchanged name skips the directory move.
        /// </summary>
        public override void AfterModifyNodeName(string oldNodeName, string newNodeName)
        {
            base.AfterModifyNodeName(oldNodeName, newNodeName);
            if (oldNodeName != newNodeName)
            {
                //旧路径
                var oldPath = _hmiFolder.FullPath;
                _hmiFolder.FolderName = newNodeName;

                //新路径
                var newPath = _hmiFolder.FullPath;

                //修改目录
                Directory.Move(oldPath, newPath);
            }
            IsModify = false;
        }

        /// <summary>
        /// A top-level folder returns only its FolderName, which the view compares with "Views". A
        /// nested folder returns its parent's full path joined with this node's Name.
        /// </summary>
        public string GetViewsPath()
        {
            if (_hmiFolder.Parent == null)
                return _hmiFolder.FolderName;
            else
                return Path.Combine(_hmiFolder.Parent.FullPath, Name);
        }

        public void Remove(HMITreeNodeViewModel nodeViewModel)
        {
            _mainViewModel.HMITreeNodeViewModels.Remove(nodeViewModel);
        }
        /// <summary>
        /// Walks the subtree and removes every page node from the main view model's open-page set,
        /// so SaveModel does not write pages that are gone.
        /// </summary>
        public void Remove()
        {
            foreach (var item in this.ChildViewModels)
            {
                if (item is HMITreeNodeGroupViewModel nodeGroupViewModel)
                {
                    nodeGroupViewModel.Remove();
                }
                if (item is HMITreeNodeViewModel nodeViewModel)
                {
                    Remove(nodeViewModel);
                }
            }
        }
        public override void Dispose()
        {
            this.Remove();
            base.Dispose();
        }
    }
}
