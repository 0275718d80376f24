/*
 * Builds the editable configuration of a data-service topic. It has three parts: an abstract
 * settings object, a tree of nested BaseDataServiceGroup groups, and a link view model that joins
 * them. TopicGroupLinkViewModel wraps a GroupLink. Its LoadModel builds a TemplatesViewModel and a
 * root TopicTreeNodeViewModel over the link's group collection. LoadTree then makes one node per
 * group, recursively, and each node asks Config.GetDataCollection for its item list. Saving runs
 * the same path backwards: each node saves its data collection, and SaveTree clears and refills
 * the model collections from the current nodes. Every node shares one Config and one
 * TemplatesViewModel instance.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.Cache;
using ZALVIRIO.SCADA.DataService.Templates;
using ZALVIRIO.SCADA.DataServiceConfig.View;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    using System.Collections.ObjectModel;

    public abstract class TopicConfigViewModel:BaseViewModel
    {
        private bool _isEnable;
        private string _description;
        /// <summary>
        /// Defaults to 2000 ms; the setter below rejects non-positive values, so the field stays
        /// positive.
        /// </summary>
        private int _ReconnectInterval = 2000;

        private CacheConfig _cacheConfig = new CacheConfig();
        /// <summary>
        /// Implemented by concrete topic configurations to build the item list for one group node;
        /// TopicTreeNodeViewModel.LoadModel calls it with the node and the group it wraps.
        /// </summary>
        public abstract BaseViewModel GetDataCollection(TopicTreeNodeViewModel parent, BaseDataServiceGroup dataServiceGroup);
    
        [DisplayName("是否启用")]
        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                // Only a real change marks IsModify and raises the event; assigning the current
                // value again leaves the flag as it was.
                if (value != _isEnable)
                {
                    _isEnable = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(IsEnable));
                }
            }
        }

        [DisplayName("描述")]
        public string Description
        {
            get { return _description; }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }
        /// <summary>
        /// 重连时间
        /// </summary>
        [DisplayName("重连时间（ms）")]
        public int ReconnectInterval 
        {
            get => _ReconnectInterval;
            set 
            {
                // Zero or negative input is silently ignored; for example, setting 0 keeps the
                // previous 2000.
                if (value != _ReconnectInterval && value>0) 
                {
                    _ReconnectInterval = value;
                    OnPropertyChanged(nameof(ReconnectInterval));
                    IsModify = true;
                }
            }
        }
       
        public CacheConfig CacheConfig
        {
            get => _cacheConfig;
            set
            {
                // Assigning a value equal to the current one leaves IsModify untouched.
                if (value != _cacheConfig)
                {
                    _cacheConfig = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(CacheConfig));
                }
            }
            }
        public void OpenCacheConfig() 
        {
            // The dialog's view model receives the current CacheConfig object itself; no copy is
            // made here.
            var cacheConfigView=new CacheConfigView(new CacheConfigViewModel(CacheConfig));
            ScadaWorkbenchManager.ShowWindow(cacheConfigView.CreateWindowSetting("缓存配置"));
            
            // isSave is read after ShowWindow returns; only a saved dialog marks this
            // configuration as modified.
            if (cacheConfigView.isSave) 
            {
                IsModify = true;
            }
            
         
        }
        /// <summary>
        /// 分组名称默认递增计数的Item名称，
        /// 比如如果是Visa，命名格式为Group，Group，Group1.......
        /// </summary>
        public virtual string NewGroupName { get; set; } = "Group";
    }

    

    /// <summary>
    /// 设备视图模型岛
    /// </summary>
    public class TopicTreeNodeViewModel : TreeNodeBaseViewModel
    {
        /// <summary>
        /// 如果是删除分组模板类，有的模板在设备的数据属性中已经使用，分组模板删除需要弹出警告。
        /// 因此，需要一个获取模板类的属性
        /// </summary>
        public TemplatesViewModel TemplatesViewModel { get; set; }

        /// <summary>
        /// 订阅配置信息
        /// </summary>
        public TopicConfigViewModel Config { get; set; }
       
        protected override bool IsModelMap { get; set; }= true;

        /// <summary>
        /// 设备分组
        /// </summary>
        public ObjectCollection<GroupLink, BaseDataServiceGroup> MqttGroups { get; set; }

        /// <summary>
        /// Root constructor: Model is the whole group collection rather than one group, and child
        /// nodes come from LoadTree. Unlike the per-group constructor, it adds no context menu and
        /// sets no DataCollection.
        /// </summary>
        public TopicTreeNodeViewModel(ObjectCollection<GroupLink, BaseDataServiceGroup> mqttGroups,
            TemplatesViewModel templatesViewModel, TopicConfigViewModel config)
        {
            
            Model = mqttGroups;
            MqttGroups = mqttGroups;
            TemplatesViewModel = templatesViewModel;
            Config = config;

            LoadTree();
        }

        #region 加载或者保存模型
        /// <summary>
        /// 通过model加载成视图模型，ViewModel的加载不是一个嵌套结构，
        /// 而是每个ViewModel独立加载，保存亦然。
        /// </summary>
        public void LoadTree()
        {
            // A null collection leaves the tree empty; it is logged at trace level.
            if (MqttGroups == null)
            {
                Logger.Trace("Groups is Null");
                return;
            }

            //如果Group没有分组，加载默认分组
            if (MqttGroups.Count <= 0)
            {
                // An empty collection gets one default group, so ChildViewModels[0] exists for the
                // selection below; this also adds the group to the model itself.
                MqttGroups.Add(new BaseDataServiceGroup() { Name = Config.NewGroupName });
            }

            foreach (var mqttGroup in MqttGroups)
            {
                // The per-group constructor loads the group's name and data collection; AllowMove
                // is false, which keeps top-level groups from being moved.
                var newNodeViewModel = new TopicTreeNodeViewModel(mqttGroup, TemplatesViewModel, Config);
                newNodeViewModel.AllowMove = false;
                RecursionCreateTree(newNodeViewModel, mqttGroup?.Groups);
                AddChild(newNodeViewModel);
            }

            //默认选择第一个
            ChangeTreeViewSelectedItemToNewTreeNode(ChildViewModels[0], true);
            //这句很重要，因为上面的操作会对左侧树形结构的列表（Group）和右侧对应的Item列表一对一加载并添加，
            //IsModify在上面的操作中会被写为True，因此，上面代码执行完毕后，IsModify被强制设置为false
            //IsModify在数据变化时（例如添加group或者item）为True，在成功保存时设置为false， 代表当前的配置情况是否已经保存到文件
            IsModify = false;
        }

        /// <summary>
        /// 将视图模型保存为模型数据
        /// </summary>
        public void SaveTree()
        {
            //先清空原始对象数据
            MqttGroups.Clear();

            // Nodes are saved in tree order, so the rebuilt MqttGroups follows the order of the
            // tree's children after any moves or deletions.
            foreach (TopicTreeNodeViewModel mqttGroupTreeNode in ChildViewModels)
            {
                // SaveModel must run first, because it replaces the node's Model with the data
                // collection's group and writes the current Name into it.
                mqttGroupTreeNode.SaveModel();
                //因为model类型的编译时类型是object类型，在传参的时候会隐式转换为object类型
                //此处需要参考此用法，写两个函数RecursionCreateTree和RecursionSaveTree，首先从参数里面传入的是Models的原始集合，
                //此处需要定义新的视图模型和模型的父级，此处，需要通过as操作符，将中间编译类型object转换为正式类型，参与构造。
                BaseDataServiceGroup mqttGroup = mqttGroupTreeNode.Model as BaseDataServiceGroup;
                // Rebuilds the group's subgroups from the node's children before the group is
                // added.
                RecursionSaveTree(mqttGroup, mqttGroupTreeNode.ChildViewModels);
                MqttGroups.Add(mqttGroup);
            }

            // The in-memory model now matches the tree, so the unsaved-changes flag is cleared.
            IsModify = false;
        }

        /// <summary>
        /// 遍历生成树形结构
        /// </summary>
        /// <param name="parentTreeNode"></param>
        /// <param name="childQueueGroups"></param>
        private void RecursionCreateTree(TopicTreeNodeViewModel parentTreeNode,
            ObjectCollection<BaseDataServiceGroup, BaseDataServiceGroup> childQueueGroups)
        {
            if (parentTreeNode == null)
            {
                return;
            }

            if (childQueueGroups == null || childQueueGroups.Count <= 0)
            {
                return;
            }

            foreach (var mqttGroup in childQueueGroups)
            {
                TopicTreeNodeViewModel childTreeNode = new TopicTreeNodeViewModel(mqttGroup, TemplatesViewModel,Config);
                parentTreeNode.AddChild(childTreeNode);
                // Recursion depth follows group nesting: group A holding B, which holds C, gives
                // node A → node B → node C.
                if (mqttGroup.Groups?.Count > 0)
                {
                    RecursionCreateTree(childTreeNode, mqttGroup.Groups);
                }
            }
        }

        /// <summary>
        /// 遍历保存子树
        /// </summary>
        /// <param name="parentMqttGroup"></param>
        /// <param name="childTreeNodes"></param>
        private void RecursionSaveTree(BaseDataServiceGroup parentMqttGroup,
            ObservableCollection<TreeNodeBaseViewModel> childTreeNodes)
        {
            if (parentMqttGroup == null)
            {
                return;
            }

            // Existing subgroups are cleared so the model mirrors the current child nodes,
            // including ones that were deleted.
            parentMqttGroup.Groups?.Clear();


            if (childTreeNodes == null || childTreeNodes.Count <= 0)
            {
                return;
            }

            foreach (var childtreeNode in childTreeNodes)
            {
                // After SaveModel, Model may point to the data collection's group, so Model is
                // read only after this call.
                childtreeNode.SaveModel();
                BaseDataServiceGroup mqttGroup = childtreeNode.Model as BaseDataServiceGroup;
                if (mqttGroup != null)
                {
                    parentMqttGroup.Groups.Add(mqttGroup);
                }
                // Clears the child's subgroups here because the recursion below runs only when the
                // child has child nodes; a leaf node therefore ends with no stale subgroups.
                mqttGroup?.Groups?.Clear();

                if (childtreeNode.ChildViewModels?.Count > 0)
                {
                    RecursionSaveTree(mqttGroup, childtreeNode.ChildViewModels);
                }
            }
        }

        #endregion

        #region 继承的方法

        public TopicTreeNodeViewModel(BaseDataServiceGroup dataServiceGroup,   TemplatesViewModel templatesViewModel, TopicConfigViewModel config)
        {
            TemplatesViewModel = templatesViewModel;
            Config = config;

            // config is dereferenced immediately, so this constructor needs a non-null config; a
            // null group is replaced by an empty one.
            NewGroupDefaultName = config.NewGroupName;

            if (dataServiceGroup == null)
            {
                dataServiceGroup = new BaseDataServiceGroup();
            }

            Model = dataServiceGroup;
            LoadModel();

            #region 菜单
            // Adds the node's "设置" (settings) menu entry; CanExcute always returns true, so the
            // entry is always enabled.
            this.AddContextMenu("设置", IconType.卡片预览, new Common.Command.CustomDelegate.DelegateCommand(Excute), CanExcute);
            #endregion
        }

        private bool CanExcute()
        {
            return true;
        }



        /// <summary>
        /// Acts only when the node's data collection is a TopicItemsViewModel. It opens
        /// GroupConfigView as a modal dialog owned by the main window and always returns null.
        /// </summary>
        private object Excute(object[] paremeters)
        {
            var topicItems = DataCollection as TopicItemsViewModel;
            if (topicItems == null)
            {
                return null;
            }
            var groupView = new GroupConfigView(topicItems.IsSort) { Owner = System.Windows.Application.Current.MainWindow};
            var result= groupView.ShowDialog();
            if (result == true)
            {
                // IsChecked is a nullable bool; an indeterminate (null) state is stored as false.
                topicItems.IsSort = groupView.IsSort.IsChecked == true ? true : false;
            }
            return null;
                

        }

        /// <summary>
        /// 删除前的判断，根节点不允许删除
        /// </summary>
        /// <returns></returns>
        public override bool CanExecuteDeleteCurrentNode()
        {
            if (base.CanExecuteDeleteCurrentNode() == false)
            {
                return false;
            }

            //只有1节点的情况下，不允许删除根节点
            if (IsRootNode() && (Parent as TopicTreeNodeViewModel).ChildViewModels.Count <= 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks for a name clash among siblings through the parent's data collection; the result
        /// is false when there is no parent or the parent's collection is not a
        /// TopicItemsViewModel.
        /// </summary>
        public override bool CheckDataIfExistSameGroupName(string inputNodeName)
        {
            var isExist = false;
            if (ParentNode != null)
            {
                //判断当前节点group中是否存在相同的字符串名称
                var parentNodeData = ParentNode.DataCollection as TopicItemsViewModel;
                if (parentNodeData != null)
                {
                    if (parentNodeData.ChildViewModels?.Count > 0 && parentNodeData.ContainsName(inputNodeName))
                    {
                        isExist = true;
                    }
                }
            }

            return isExist;
        }

        /// <summary>
        /// 判断数据里面是否存在tag地址相同的数据
        /// </summary>
        /// <param name="tagPath"></param>
        /// <returns></returns>
        public bool ExistUseSameTagPath(string tagPath)
        { 
            // Only MqttItemsViewModel collections are searched; any other collection type reports
            // no duplicate.
            var item=DataCollection as MqttItemsViewModel;
            if (item==null)
            {
                return false;
            }

            foreach (var itemViewModel in item.ChildViewModels)
            {
                // Compares with string ==, which is ordinal and case-sensitive, and stops at the
                // first match.
                if ((itemViewModel as MqttItemViewModel)?.TagPath == tagPath)
                {
                    return true;
                }
            }

            return false;
        }

 

        /// <summary>
        /// 在当前节点下新建一个分组，并返回新建的节点对象
        /// </summary>
        /// <returns></returns>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            TopicTreeNodeViewModel node = null;
            try
            {
                // The new node wraps a fresh empty group; the catch block rethrows without
                // changes.
                node = new TopicTreeNodeViewModel(new BaseDataServiceGroup(),TemplatesViewModel,Config);
            }
            catch (Exception)
            {
                throw;
            }

            return node;
        }

        public override void LoadModel()
        {
            var dataServiceGroup = Model as BaseDataServiceGroup;
            if (dataServiceGroup == null)
            {
                Logger.Trace("Model is Null");
                return;
            }

            //由Model的分组加载节点的视图模型
            Name = dataServiceGroup.Name;

            // The data collection is built by the concrete Config, so each topic type decides the
            // item list shown for a group.
            DataCollection = Config.GetDataCollection(this,dataServiceGroup);
        }

        public override void SaveModel()
        {
            var dataServiceGroup = Model as BaseDataServiceGroup;
            if (dataServiceGroup == null)
            {
                Logger.Trace("Model is Null");
                return;
            }

            // The data collection saves its items first. Model is then replaced by the
            // collection's group, with the node's Name written into it.
            DataCollection?.SaveModel();
            //将当前视图模型的分组名称保存到模型分组
            dataServiceGroup = DataCollection?.Model as BaseDataServiceGroup;
            if (dataServiceGroup != null)
            {
                dataServiceGroup.Name = Name;
            }

            Model = dataServiceGroup;
        }
        #endregion
    }

 
    /// <summary>
    /// 设备连接视图模型岛
    /// </summary>
    public class TopicGroupLinkViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        private readonly GroupLink _groupLink;
        private readonly DataLinkViewModel _dataLinkViewModel;

        protected override bool IsModelMap { get; set; }=true;

        public ObjectCollection<DataLink, Template> Templates { get; set; }

        public TopicConfigViewModel Config { get; set; }
        /// <summary>
        /// 模板列表
        /// </summary>
        public TemplatesViewModel TemplatesViewModel { get; set; }
        /// <summary>
        /// 采集分组
        /// </summary>
        public TopicTreeNodeViewModel CustomTreeViewModel { get; set; }

        public TopicGroupLinkViewModel(GroupLink groupLink, DataLinkViewModel dataLinkViewModel, TopicConfigViewModel config)
        {
            Model = groupLink;
            _groupLink = groupLink;

            Templates = groupLink?.Templates;
           
            _dataLinkViewModel = dataLinkViewModel;
            Config = config;
            LoadModel();
        }

        public override void LoadModel()
        {
               
            // Without templates, TemplatesViewModel stays null, which is why later calls use ?. on
            // it.
            if (Templates != null)
            {
                TemplatesViewModel = new TemplatesViewModel(Templates, this);
            }

            // The root tree node edits _groupLink.Groups in place and shares this object's Config
            // and TemplatesViewModel; the initializer sets TemplatesViewModel to the same value
            // again.
            CustomTreeViewModel = new TopicTreeNodeViewModel(_groupLink.Groups, TemplatesViewModel,Config) { TemplatesViewModel = TemplatesViewModel };
            // Children are added in this order: the settings object first, then the group tree.
            AddChild(Config);
            AddChild(CustomTreeViewModel);
        }

        public override void SaveModel()
        {
           // Saves the settings, then the templates, then the tree; SaveTree clears and refills
           // the link's group collection.
           Config.SaveModel();
           TemplatesViewModel?.SaveModel();
           CustomTreeViewModel.SaveTree();
        }
        /// <summary>
        /// TemplatesViewModel is never added with AddChild, so it is cleared here explicitly before
        /// the base handles the children.
        /// </summary>
        public override void ClearMapViewModel() {
            TemplatesViewModel?.ClearMapViewModel();
            base.ClearMapViewModel();
        }
        public override void SetSelfAndChildrenState(ObjectStatus objectStatus)
        {
            // For the same reason, the state is passed to the templates explicitly before it is
            // applied to the children.
            TemplatesViewModel?.SetSelfAndChildrenState(objectStatus);
            base.SetSelfAndChildrenState(objectStatus);
        }
        
    }
}
