/*
 * Loads an alarm server's group hierarchy into an editable tree and saves the edited tree back
 * into the server. LoadModel wraps a view model for the root group in a container node, mirrors
 * the child groups depth-first below it, and loads the database configuration. SaveModel walks the
 * tree in the same shape, rebuilding each group's child list from the tree nodes, then saves the
 * templates grid and the server. Every tree node shares the templates grid view model obtained in
 * the constructor.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System.Collections.ObjectModel;
using System.Linq;
using ZALVIRIO.SCADA.UICore.View.ViewModel;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    public class AlarmGroupViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        protected override bool IsModelMap { get; set; } = true;

        public List<AlarmGroup> AlarmGroups { get; set; } = new List<AlarmGroup>();

        public AlarmServer AlarmServer { get; set; }

        public AlarmTreeNodeViewModel CustomTreeViewModel { get; set; }

        public DatabaseConfig DatabaseConfig { get; set; }

        /// <summary>
        /// Shared with every AlarmTreeNodeViewModel, and cleared together with this view model's
        /// own map.
        /// </summary>
        private TemplatesDataGridViewModel _templatesDataGridViewModel;

        public AlarmGroupViewModel() : this(null)
        {
        }

        public AlarmGroupViewModel(AlarmServer alarmServer)
        {
            // Without a server, nothing is set up and LoadModel is not called. The parameterless
            // constructor takes this path.
            if (alarmServer == null)
            {
                return;
            }
            _templatesDataGridViewModel = TemplatesDataGridViewModel.GetInstance(alarmServer.AlarmManager, true);
            _templatesDataGridViewModel.Parent = this;
            AlarmServer = alarmServer;
            LoadModel();
        }

        public override void ClearMapViewModel()
        {
            _templatesDataGridViewModel?.ClearMapViewModel();
            base.ClearMapViewModel();
        }

        public override void LoadModel()
        {
            if (AlarmServer.AlarmManager.RootGroup == null)
            {
                Logger.Trace("RootGroup is Null");
                return;
            }

            // CustomTreeViewModel is a container whose only child is the root node; SaveModel
            // reads the root back as that container's first child.
            CustomTreeViewModel = new AlarmTreeNodeViewModel(_templatesDataGridViewModel);
            var rootTreeNode = new AlarmTreeNodeViewModel(_templatesDataGridViewModel, AlarmServer.AlarmManager.RootGroup);

            // The root group node cannot be renamed, deleted, moved or given siblings, so the tree
            // keeps a single root.
            rootTreeNode.AllowAddSameLevelNode = false;
            rootTreeNode.AllowReName = false;
            rootTreeNode.AllowDelete = false;
            rootTreeNode.AllowMove = false;
            RecursionCreateTree(rootTreeNode, AlarmServer.AlarmManager.RootGroup.AlarmGroups);

            LoadDatabaseConfig();

            CustomTreeViewModel.AddChild(rootTreeNode);
            //视图初始化显示根节点视图模型
            CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(rootTreeNode, true);
            AddChild(CustomTreeViewModel);
            // Cleared last so the newly built tree starts out unmodified.
            IsModify = false;
        }

        public override void SaveModel()
        {
            //获取第一个节点，并进行保存
            CustomTreeViewModel.ChildViewModels[0].SaveModel();
            // The root node's saved model replaces the server's RootGroup before the root's
            // children are rebuilt from the tree.
            AlarmServer.AlarmManager.RootGroup = CustomTreeViewModel?.ChildViewModels[0].Model as AlarmGroup;
            //递归保存树
            RecursionSaveTree(AlarmServer.AlarmManager.RootGroup, CustomTreeViewModel?.ChildViewModels[0]?.ChildViewModels);
            _templatesDataGridViewModel.SaveModel();
            AlarmServer.Save();
            IsModify = false;
        }

        private void LoadDatabaseConfig()
        {
            try
            {
                // Looks up this server's database configuration in the HDA plug-in by server name,
                // and creates a new InfluxDB configuration when none is found. Any exception is
                // only logged, which leaves DatabaseConfig unchanged.
                HDAConfigHelper.TryGetDatabaseConfig(ServerHostManager.GetServerHost().Project.PlugIns["HDA"] as HDAServer, AlarmServer.Name, out DatabaseConfig config);
                DatabaseConfig = config ?? DatabaseConfigViewModel.CreateNewDatabaseConfigWithInfluxDb();
            }
            catch (System.Exception ex)
            {
                Logger.Info(ex.Message);
            }
        }

        private void RecursionCreateTree(TreeNodeBaseViewModel parentTreeNode, ObjectCollection<AlarmGroup, AlarmGroup> childTagGroups)
        {
            if (parentTreeNode == null)
            {
                return;
            }
            if (childTagGroups == null || childTagGroups.Count <= 0)
            {
                return;
            }
            foreach (var childTagGroup in childTagGroups)
            {
                var alarmTreeNodeViewModel = new AlarmTreeNodeViewModel(_templatesDataGridViewModel, childTagGroup);
                parentTreeNode.AddChild(alarmTreeNodeViewModel);
                // Recurses only into groups that have children, which mirrors the group hierarchy
                // depth-first.
                if (childTagGroup.AlarmGroups?.Count > 0)
                {
                    RecursionCreateTree(alarmTreeNodeViewModel, childTagGroup.AlarmGroups);
                }
            }
        }

        private void RecursionSaveTree(AlarmGroup parentAlarmGroup, ObservableCollection<TreeNodeBaseViewModel> childTreeNodes)
        {
            if (parentAlarmGroup == null)
            {
                return;
            }

            // The child list is emptied and refilled in tree-node order, so groups removed from
            // the tree drop out and any reordering is kept. For example, a parent holding A, B, C
            // whose tree now shows C, A ends up with C, A.
            parentAlarmGroup.AlarmGroups?.Clear();
            if (childTreeNodes == null || childTreeNodes.Count <= 0)
            {
                return;
            }

            foreach (var childTreeNode in childTreeNodes)
            {
                // Each node saves first, so its Model holds the edited values before it is
                // attached to the parent.
                childTreeNode.SaveModel();
                var alarmGroup = childTreeNode.Model as AlarmGroup;
                if (alarmGroup != null)
                {
                    parentAlarmGroup.AlarmGroups.Add(alarmGroup);
                }
                // Clearing here means a group whose node has no children ends with an empty list,
                // because the recursive call is skipped for that node.
                alarmGroup.AlarmGroups.Clear();
                if (childTreeNode.ChildViewModels?.Count > 0)
                {
                    RecursionSaveTree(alarmGroup, childTreeNode.ChildViewModels);
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
