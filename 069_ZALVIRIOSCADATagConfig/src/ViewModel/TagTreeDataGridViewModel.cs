/*
 * Builds and saves the tag configuration tree for a TagServer, along with the historical-data
 * database settings tied to it. LoadModel wraps the root TagGroup and its nested groups in
 * tree-node view models under one container node. It then reads the HDA plugin's data source,
 * database config and dispatcher settings, and applies them to matching tag view models. SaveModel
 * walks the node tree the other way: each node saves itself, its TagGroup is re-added to its
 * parent's cleared TagGroups, and every node's DataBaseList entries are gathered into
 * _dataBaseList. After TagServer.Save, SaveDatabaseConfig turns those entries into a data source
 * registered with the HDA server.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICore.View.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZALVIRIO.SCADA.TagConfig.ViewModel
{
    public class TagTreeDataGridViewModel: BaseCollectionViewModel<BaseViewModel>
    {
        protected override bool IsModelMap { get; set; } = true;

        public TagServer TagServer { get; set; }

        public TagTreeNodeViewModel CustomTreeViewModel { get; set; }

        /// <summary>
        /// Filled from the HDA "IOLink" data source during load; created at save time if still
        /// null, and then given the current database config.
        /// </summary>
        private DataSource _ioDataSource;
        /// <summary>
        /// Rebuilt on each save, root node first and then descendants depth-first, and consumed by
        /// SaveDatabaseConfig.
        /// </summary>
        private List<KeyValuePair<string, DispatcherSetting>> _dataBaseList = new List<KeyValuePair<string, DispatcherSetting>>();

        public TagTreeDataGridViewModel(TagServer tagServer)
        {
            TagServer = tagServer;
            Model = tagServer;
            // Loading runs inside the constructor, so the tree and settings exist as soon as the
            // view model does.
            LoadModel();
        }

        public override void LoadModel()
        {
            // Without a root group, neither the tree nor the database config is loaded.
            if (TagServer.RootTagGroup == null)
            {
                Logger.Warn("RootTagGroup is Null");
                return;
            }

            CustomTreeViewModel = new TagTreeNodeViewModel(TagServer);
            var rootTagGroupNode = new TagTreeNodeViewModel(TagServer.RootTagGroup);
            // The root node is locked against sibling adds, rename, delete and move so the
            // container keeps a single child, which SaveModel reads as ChildViewModels[0].
            rootTagGroupNode.AllowAddSameLevelNode = false;
            rootTagGroupNode.AllowReName = false;
            rootTagGroupNode.AllowDelete = false;
            rootTagGroupNode.AllowMove = false;
            RecursionCreateTree(rootTagGroupNode, TagServer.RootTagGroup.TagGroups);
            LoadDatabaseConfig();
            CustomTreeViewModel.AddChild(rootTagGroupNode);
            CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(rootTagGroupNode, true);
            AddChild(CustomTreeViewModel);
            
            // Building the tree is not counted as a user edit.
            IsModify = false;
        }

        public override void SaveModel()
        {
            // Cleared first so that repeated saves do not accumulate duplicate entries.
            _dataBaseList.Clear();
            CustomTreeViewModel.ChildViewModels[0].SaveModel();
            TagServer.RootTagGroup = CustomTreeViewModel.ChildViewModels[0].Model as TagGroup;
            foreach (var dataBase in (CustomTreeViewModel.ChildViewModels[0].DataCollection as TagDataGridViewModel).DataBaseList)
            {
                _dataBaseList.Add(dataBase);
            }

            // Rebuilds every TagGroups collection below the root from the current nodes and
            // appends descendants' DataBaseList entries.
            RecursionSaveTree(TagServer.RootTagGroup, CustomTreeViewModel.ChildViewModels[0].ChildViewModels);
            TagServer.Save();
            // Runs after _dataBaseList has been fully collected by the steps above.
            SaveDatabaseConfig();
            IsModify = false;
        }

        /// <summary>
        /// 保存数据库配置项
        /// </summary>
        private void SaveDatabaseConfig()
        {
            // Any exception is logged and swallowed, so SaveModel still clears IsModify even if
            // the HDA update failed.
            try
            {
                (TagDbConfigViewModel.DatabaseConfigViewModel)?.SaveModel();
                // The shared DatabaseConfig is replaced only when the config view model has a
                // model; otherwise the value set at load is kept.
                if ((TagDbConfigViewModel.DatabaseConfigViewModel)?.Model != null)
                {
                    TagDbConfigViewModel.DatabaseConfig = (TagDbConfigViewModel.DatabaseConfigViewModel)?.Model as DatabaseConfig;
                }

                var hdaServer = ServerHostManager.GetServerHost().Project.PlugIns["HDA"] as HDAServer;
                // When no database config exists, a new InfluxDB-based default is used.
                DataSource newTagDataSource = HDAConfigHelper.CreateNewDataSource(_dataBaseList, TagServer.Name, TagDbConfigViewModel.DatabaseConfig
                    ?? DatabaseConfigViewModel.CreateNewDatabaseConfigWithInfluxDb());
                if (_ioDataSource == null)
                {
                    _ioDataSource = new DataSource
                    {
                        ModuleName = "IOLink"
                    };
                }
                _ioDataSource.DatabaseConfig = TagDbConfigViewModel.DatabaseConfig
                                                    ?? DatabaseConfigViewModel.CreateNewDatabaseConfigWithInfluxDb();
                HDAConfigHelper.AddDataSource(newTagDataSource, hdaServer, true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// 加载数据库配置项
        /// </summary>
        private void LoadDatabaseConfig()
        {
            // Exceptions are logged at Info level and swallowed, so loading can stop partway with
            // only some settings applied.
            try
            {
                var hdaServer = ServerHostManager.GetServerHost().Project.PlugIns["HDA"] as HDAServer;
                // The Try result is ignored; _ioDataSource takes whatever the out parameter holds.
                HDAConfigHelper.TryGetDataSource(hdaServer, "IOLink", out DataSource dataSource);
                _ioDataSource = dataSource;

                HDAConfigHelper.TryGetDatabaseConfig(hdaServer, "TagServer", out DatabaseConfig databaseConfig);
                TagDbConfigViewModel.DatabaseConfig = databaseConfig
                    ?? DatabaseConfigViewModel.CreateNewDatabaseConfigWithInfluxDb();
                if (HDAConfigHelper.TryGetTagDispatcherSettings(hdaServer, "TagServer", out var tagSetting) 
                    && tagSetting != null)
                {
                    var dic = new Dictionary<string, DispatcherSetting>();
                    foreach (var item in tagSetting)
                    {
                        dic.Add(item.Key, item.Value);
                    }
                    var allReferenceObjects = ScadaWindowManager.GetInstance<ZALVIRIO.SCADA.UICommon.Interfaces.IReferenceAccess>()?.GetAllRefObjects();
                    // Without the reference-access service or its object map, no dispatcher
                    // settings are applied to any tag.
                    if (allReferenceObjects == null)
                    {
                        return;
                    }
                    foreach (var item in tagSetting)
                    {
                        if (allReferenceObjects.ContainsKey(item.Key))
                        {
                            // Only entries whose referenced object is a TagViewModel receive a
                            // setting; other keys are skipped.
                            var child = allReferenceObjects[item.Key] as TagViewModel;
                            if (child != null)
                            {
                                // A copy is assigned so edits in a tag view model do not change
                                // the setting object read from the HDA config.
                                child.Setting = CloneSetting(item.Value);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info(ex.Message);
            }
        }

        /// <summary>
        /// Copies six properties into a new DispatcherSetting; a null input yields null.
        /// </summary>
        private DispatcherSetting CloneSetting(DispatcherSetting setting)
        {
            if (setting == null)
            {
                return null;
            }
            return new DispatcherSetting
            {
                AbsTime = setting.AbsTime,
                DeadZone = setting.DeadZone,
                DispatcherPattern = setting.DispatcherPattern,
                Interval = setting.Interval,
                IsUseAbsTime = setting.IsUseAbsTime,
                IsStateRecord = setting.IsStateRecord,
            };
        }

        /// <summary>
        /// 递归生成TreeView
        /// </summary>
        private void RecursionCreateTree(TagTreeNodeViewModel parentTreeNode, ObjectCollection<TagGroup, TagGroup> childTagGroups)
        {
            // Depth-first: each child node is attached before its own subgroups are added,
            // preserving collection order.
            if (parentTreeNode == null)
            {
                return;
            }

            if (childTagGroups == null ||
                childTagGroups.Count <= 0)
            {
                return;
            }

            foreach (TagGroup childTagGroup in childTagGroups)
            {
                TagTreeNodeViewModel childTreeNode = new TagTreeNodeViewModel(childTagGroup);
                parentTreeNode.AddChild(childTreeNode);
                if (childTagGroup.TagGroups?.Count > 0)
                {
                    RecursionCreateTree(childTreeNode, childTagGroup.TagGroups);
                }
            }
        }

        /// <summary>
        /// 递归保存TreeNode
        /// </summary>
        private void RecursionSaveTree(TagGroup parentTagGroup, ObservableCollection<TreeNodeBaseViewModel> childTreeNodes)
        {
            if (parentTagGroup == null)
            {
                return;
            }

            // Clearing and re-adding makes the node tree the source of truth: if root had groups A
            // and B and B's node was deleted, root.TagGroups ends as [A], and a moved node's group
            // appears under its new parent.
            parentTagGroup.TagGroups?.Clear();

            if (childTreeNodes == null || childTreeNodes.Count <= 0)
            {
                return;
            }

            foreach (var childTreeNode in childTreeNodes)
            {
                // The node saves first so its Model and DataCollection reflect pending edits
                // before they are read.
                childTreeNode.SaveModel();
                var dataCollection = childTreeNode.DataCollection as TagDataGridViewModel;

                if (dataCollection != null)
                {
                    foreach (var dataBase in dataCollection.DataBaseList)
                    {
                        _dataBaseList.Add(dataBase);
                    }
                }

                var childTagGroup = childTreeNode.Model as TagGroup;

                if (childTagGroup != null)
                {
                    parentTagGroup.TagGroups?.Add(childTagGroup);
                }

                // Cleared here even when the node has no children, so a group whose child nodes
                // were all removed ends up empty.
                childTagGroup?.TagGroups?.Clear();

                if (childTreeNode.ChildViewModels?.Count > 0)
                {
                    // If the node's Model is not a TagGroup, the recursive call returns at its
                    // null check, so that subtree's groups and DataBaseList entries are not
                    // collected.
                    RecursionSaveTree(childTagGroup, childTreeNode.ChildViewModels);
                }
            }
        }
    }
}
