/*
 * Turns an event server, an optional custom event server and a notification server into one tree
 * of view models for editing, and writes the edited tree back into those servers. The constructor
 * stores the three entities and calls LoadModel. LoadModel hangs up to four fixed top nodes
 * (event, custom event, notification, storage) under CustomTreeViewModel and adds that root to
 * this collection. The private create-tree methods walk each group hierarchy depth first to make
 * the nodes. SaveModel reads the top nodes back by position, rebuilds each server's group
 * hierarchy through RecursionSaveTree and then saves the servers, while selection changes go out
 * through the NotificationItemChanged callback.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.Notification;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.UICore.View.ViewModel;
using ZALVIRIO.SCADA.NotificationConfig.ViewModel.CustomEvent;
using ZALVIRIO.SCADA.CustomEvent;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    /// <summary>
    /// Keeps the server entities as public properties so SaveModel can write the edited tree back
    /// into them; the tree itself lives in CustomTreeViewModel, which LoadModel adds as this
    /// collection's only child.
    /// </summary>
    public class EventServerViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// EventServer前台解析类
        /// </summary>
        public EventServer EventServer { get; set; }

        /// <summary>
        /// CustomEventServer前台解析类
        /// </summary>
        public CustomEventServer CustomEventServer { get; set; }

        /// <summary>
        /// NotificationServer前台解析类
        /// </summary>
        public NotificationServer NotificationServer { get; set; }

        /// <summary>
        /// 存储节点的前台树
        /// </summary>
        public TreeNodeRecordViewModel TreeNodeRecordViewModel { get; set; }

        /// <summary>
        /// 数据库配置前台类
        /// </summary>
        public DatabaseConfigViewModel DatabaseConfigViewModel { get; set; }

        /// <summary>
        /// 总树
        /// </summary>
        public TreeNodeViewModel CustomTreeViewModel { get; set; }

        /// <summary>
        /// 选中项改变回调
        /// </summary>
        public Action<BaseViewModel> NotificationItemChanged;

        /// <summary>
        /// 根据服务端实体构建前台视图模型类
        /// </summary>
        /// <param name="eventServer">EventServer实体</param>
        /// <param name="notificationServer">NotificationServer实体</param>
        /// <param name="customEventServer">CustomEventServer实体</param>
        public EventServerViewModel(EventServer eventServer,NotificationServer notificationServer, CustomEventServer customEventServer)
        {
            // The assignments come before LoadModel because it reads all three properties.
            // EventServer must not be null, and NotificationServer must not be null once
            // EventServer has a root group, as LoadModel dereferences both without a check.
            EventServer = eventServer;
            NotificationServer = notificationServer;
            CustomEventServer = customEventServer;
            LoadModel();
        }

        public override void LoadModel()
        {
            // With no event root group nothing is built: CustomTreeViewModel stays unset, no child
            // is added and IsModify is left as it was, so a later SaveModel throws at its first
            // access and only logs the message.
            if (EventServer.RootGroup == null)
            {
                Logger.Info("RootGroup is Null");
                return;
            }
            // The root is built from the event server, and the top nodes below are added under it
            // in a fixed order that SaveModel relies on when it reads them by index.
            CustomTreeViewModel = new TreeNodeViewModel(EventServer);

            EventGroup eventGroups = EventServer.RootGroup;
            //事件树
            if (eventGroups != null)
            {
                // The top event node wraps the root group itself and cannot be renamed, deleted,
                // moved or given a sibling, so it keeps its place; EnableDisplayName makes it show
                // the fixed DisplayName set below.
                TreeNodeViewModel eventTree = new TreeNodeViewModel(this, eventGroups);
                eventTree.AllowAddSameLevelNode = false;
                eventTree.AllowReName = false;
                eventTree.AllowDelete = false;
                eventTree.EnableDisplayName = true;
                eventTree.AllowMove = false;
                eventTree.DisplayName = "事件";
                // Only the root group's children become child nodes; the root group itself is
                // represented by eventTree.
                EventCreateTree(eventTree, eventGroups.Groups);
                CustomTreeViewModel.AddChild(eventTree);
                CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(eventTree, true);
            }
            // The custom event node is optional. It is added only when a custom event server with
            // a root group is present, which is the same test SaveModel uses to decide whether
            // index 1 holds this node.
            if (CustomEventServer != null)
            {
                CustomEventGroup eventCustomCustomEventGroups = CustomEventServer.RootGroup;
                if (eventCustomCustomEventGroups != null)
                {
                    CustomEventTreeNodeViewModel eventCustomTree = new CustomEventTreeNodeViewModel(this, eventCustomCustomEventGroups);
                    eventCustomTree.AllowAddSameLevelNode = false;
                    eventCustomTree.AllowReName = false;
                    eventCustomTree.AllowDelete = false;
                    eventCustomTree.EnableDisplayName = true;
                    eventCustomTree.AllowMove = false;
                    eventCustomTree.DisplayName = "自定义事件";
                    // Overload resolution picks the EventCreateTree that takes a
                    // CustomEventTreeNodeViewModel and a CustomEventGroup collection, because the
                    // group collection type rules out the event overload.
                    EventCreateTree(eventCustomTree, eventCustomCustomEventGroups.Groups);
                    CustomTreeViewModel.AddChild(eventCustomTree);
                    CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(eventCustomTree, true);
                }
            }
            //通知树 
            var notificationGroups = NotificationServer.NotificationGroup;
            // Unlike the event tree, the notification tree starts one level down. The node wraps
            // Groups[0] of the notification group, so Groups must hold at least one group, and
            // only that group's children become child nodes.
            if (notificationGroups != null)
            {
                TreeNodeNotificationViewModel NotificationTree = new TreeNodeNotificationViewModel(this, notificationGroups.Groups[0]);
                NotificationTree.AllowAddSameLevelNode = false;
                NotificationTree.AllowReName = false;
                NotificationTree.AllowDelete = false;
                NotificationTree.EnableDisplayName = true;
                NotificationTree.AllowMove = false;
                NotificationTree.DisplayName = "通知";
                NotificationCreateTree(NotificationTree, notificationGroups.Groups[0].Groups);
                CustomTreeViewModel.AddChild(NotificationTree);
                CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(NotificationTree, true);

                // The storage node is built from the item stored under the key Record. It also
                // forbids sub nodes and is kept in the TreeNodeRecordViewModel property for
                // outside access.
                TreeNodeRecordViewModel treeNodeRecordViewModel = new TreeNodeRecordViewModel(this, notificationGroups.Items["Record"]);
                treeNodeRecordViewModel.AllowAddSameLevelNode = false;
                treeNodeRecordViewModel.AllowReName = false;
                treeNodeRecordViewModel.AllowDelete = false;
                treeNodeRecordViewModel.AllowAddSubNode = false;
                treeNodeRecordViewModel.EnableDisplayName = true;
                treeNodeRecordViewModel.AllowMove = false;
                treeNodeRecordViewModel.DisplayName = "存储";
                TreeNodeRecordViewModel = treeNodeRecordViewModel;
                CustomTreeViewModel.AddChild(treeNodeRecordViewModel);
                CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(treeNodeRecordViewModel, true);
            }

            // The root joins this collection only after all of its top nodes are in place.
            AddChild(CustomTreeViewModel);

            // Cleared last so that a freshly loaded tree counts as unmodified.
            IsModify = false;
        }

        /// <summary>
        /// Builds the tree depth first. Each child group gets a node added to parentTreeNode in
        /// collection order, and its own children are built before the next sibling. A null parent
        /// or a null or empty collection adds nothing. Example: groups A (with A1, A2) and B give
        /// parent → A → A1, A2, then B.
        /// </summary>
        private void EventCreateTree(TreeNodeViewModel parentTreeNode, ObjectCollection<EventGroup, EventGroup> childGroups)
        {

            if (parentTreeNode == null)
                return;

            if (childGroups == null || childGroups.Count <= 0)
                return;

            foreach (var child in childGroups)
            {
                //子节点生成
                TreeNodeViewModel tempRootTreeNode = new TreeNodeViewModel(this, child);
                parentTreeNode.AddChild(tempRootTreeNode);

                if (child.Groups != null && child.Groups.Count > 0)
                {
                    EventCreateTree(tempRootTreeNode, child.Groups);
                }
            }
        }

        /// <summary>
        /// Builds custom event nodes the same way as the event builder. Below the first level it
        /// recurses through the CustomEventTreeNodeViewModel overload of EventCreateTree, which
        /// does the same work.
        /// </summary>
        private void CustomEventCreateTree(CustomEventTreeNodeViewModel parentTreeNode, ObjectCollection<CustomEventGroup, CustomEventGroup> childGroups)
        {

            if (parentTreeNode == null)
                return;

            if (childGroups == null || childGroups.Count <= 0)
                return;

            foreach (var child in childGroups)
            {
                //子节点生成
                CustomEventTreeNodeViewModel tempRootTreeNode = new CustomEventTreeNodeViewModel(this, child);
                parentTreeNode.AddChild(tempRootTreeNode);

                if (child.Groups != null && child.Groups.Count > 0)
                {
                    EventCreateTree(tempRootTreeNode, child.Groups);
                }
            }
        }


        /// <summary>
        /// Custom event counterpart of the event builder. LoadModel reaches it through overload
        /// resolution, and it calls itself for deeper levels.
        /// </summary>
        private void EventCreateTree(CustomEventTreeNodeViewModel parentTreeNode, ObjectCollection<CustomEventGroup,CustomEventGroup> childGroups)
        {

            if (parentTreeNode == null)
                return;

            if (childGroups == null || childGroups.Count <= 0)
                return;

            foreach (var child in childGroups)
            {
                //子节点生成
                CustomEventTreeNodeViewModel tempRootTreeNode = new CustomEventTreeNodeViewModel(this, child);
                parentTreeNode.AddChild(tempRootTreeNode);

                if (child.Groups != null && child.Groups.Count > 0)
                {
                    EventCreateTree(tempRootTreeNode, child.Groups);
                }
            }
        }
        /// <summary>
        /// Same depth-first walk for notification groups, making a TreeNodeNotificationViewModel
        /// for each group.
        /// </summary>
        private void NotificationCreateTree(TreeNodeNotificationViewModel parentTreeNode, ObjectCollection<NotificationGroup,NotificationGroup> childGroups)
        {
            if (parentTreeNode == null)
                return;

            if (childGroups == null || childGroups.Count <= 0)
                return;

            foreach (var child in childGroups)
            {
                //子节点生成
                TreeNodeNotificationViewModel tempRootTreeNode = new TreeNodeNotificationViewModel(this, child);
                parentTreeNode.AddChild(tempRootTreeNode);

                if (child.Groups != null && child.Groups.Count > 0)
                {
                    NotificationCreateTree(tempRootTreeNode, child.Groups);
                }
            }
        }

        //保存树
        public override void SaveModel()
        {
            // Every step shares one try block, so the first failure skips all later steps and
            // IsModify keeps its value. Groups already rebuilt in memory before the failure stay
            // rebuilt.
            try
            {
                //保存事件树
                CustomTreeViewModel.ChildViewModels[0].SaveModel();
                // SaveModel reads the top nodes by position, in the order LoadModel added them:
                // event, custom event, notification and storage. Each top node must be a
                // BaseCollectionViewModel<TreeNodeBaseViewModel> for the cast to hold.
                RecursionSaveTree(EventServer?.RootGroup, ((BaseCollectionViewModel<TreeNodeBaseViewModel>)CustomTreeViewModel.ChildViewModels[0]).ChildViewModels);

                // Index 1 is the custom event tree only when LoadModel added one, for a custom
                // event server with a root group; without it the notification and storage nodes
                // sit one index lower. If any save step throws, the catch below logs the message,
                // and no server is saved.
                int custom = CustomEventServer?.RootGroup != null ? 1 : 0;
                if (custom == 1)
                {
                    CustomTreeViewModel.ChildViewModels[1].SaveModel();
                    // The custom tree is rebuilt under the same rules as the event tree, against
                    // the custom server's root group.
                    RecursionSaveTree(CustomEventServer?.RootGroup, ((BaseCollectionViewModel<TreeNodeBaseViewModel>)CustomTreeViewModel.ChildViewModels[1]).ChildViewModels);
                }
                //保存通知树
                CustomTreeViewModel.ChildViewModels[1 + custom].SaveModel();
                // Rebuilds under Groups[0], matching LoadModel, which made the notification node
                // from that group. The null-conditional covers only NotificationServer, so
                // NotificationGroup itself must be set.
                RecursionSaveTree(NotificationServer?.NotificationGroup.Groups[0], ((BaseCollectionViewModel<TreeNodeBaseViewModel>)CustomTreeViewModel.ChildViewModels[1 + custom]).ChildViewModels);
                // The storage node has no sub nodes, so it is saved on its own without a tree
                // rebuild.
                CustomTreeViewModel.ChildViewModels[2 + custom].SaveModel();

                // Items ends up holding only the storage node's Model; any other items the group
                // held are dropped. The Model must be a BaseNotificationItem, or the cast throws.
                NotificationServer?.NotificationGroup.Items.Clear();
                NotificationServer?.NotificationGroup.Items.Add((BaseNotificationItem)CustomTreeViewModel.ChildViewModels[2 + custom].Model);
                //保存数据库连接配置
                DatabaseConfigViewModel?.SaveModel();

                //保存更改
                EventServer?.Save();
                // Saved whenever the custom server exists, even when it had no root group and its
                // tree was skipped.
                CustomEventServer?.Save();
                NotificationServer?.Save();

                //保存起来并持久化后，更改回状态
                IsModify = false;
            }
            catch (Exception e)
            {
                // Only the message is logged. The exception is not rethrown, and IsModify keeps
                // its earlier value.
                Logger.Error(e.Message);
            }
        }

        //保存树
        private void RecursionSaveTree(NotificationGroup rootGroup, ObservableCollection<TreeNodeBaseViewModel> childViewModels)
        {
            // Makes rootGroup's child list mirror the node list. It clears the list, then for each
            // node in order saves the node, takes its Model as the group, copies the node's Name
            // onto it and appends it, recursing for nodes with children. Example: nodes A (child
            // B) and C yield rootGroup.Groups = [A, C] and A.Groups = [B], with C.Groups emptied.
            if (rootGroup == null)
            {
                return;
            }

            NotificationGroup mEventGroup = rootGroup;

            if (childViewModels == null || childViewModels.Count <= 0)
            {
                // A null or empty node list leaves rootGroup with no subgroups, so groups removed
                // in the tree also disappear from the entity.
                mEventGroup.Groups.Clear();
            }
            else
            {
                mEventGroup.Groups.Clear();

                foreach (var childViewModel in childViewModels)
                {
                    // The node's SaveModel runs before its Model is read and attached.
                    childViewModel.SaveModel();
                    // The node's Model must be a NotificationGroup. Otherwise the as cast gives
                    // null, setting Name throws, and SaveModel's catch logs it.
                    NotificationGroup groupObj = childViewModel.Model as NotificationGroup;
                    groupObj.Name = childViewModel.Name;
                    mEventGroup.Groups.Add(groupObj);

                    if (childViewModel.ChildViewModels?.Count > 0)
                    {
                        RecursionSaveTree(groupObj, childViewModel.ChildViewModels);
                    }
                    else
                    {
                        // A leaf node means the group should have no subgroups, so any subgroups
                        // left on its Model are removed.
                        groupObj.Groups?.Clear();
                    }

                }

            }



        }
        //保存树
        private void RecursionSaveTree(EventGroup rootGroup, ObservableCollection<TreeNodeBaseViewModel> childViewModels)
        {
            // Same rebuild as the notification overload, for event groups. A node whose Model is
            // not an EventGroup makes the Name assignment throw.
            if (rootGroup == null)
            {
                return;
            }

            EventGroup mEventGroup = rootGroup;

            if (childViewModels == null || childViewModels.Count <= 0)
            {
                mEventGroup.Groups.Clear();
            }
            else
            {
                mEventGroup.Groups.Clear();

                foreach (var childViewModel in childViewModels)
                {
                    childViewModel.SaveModel();
                    EventGroup groupObj = childViewModel.Model as EventGroup;
                    groupObj.Name = childViewModel.Name;
                    mEventGroup.Groups.Add(groupObj);

                    if (childViewModel.ChildViewModels?.Count > 0)
                    {
                        RecursionSaveTree(groupObj, childViewModel.ChildViewModels);
                    }
                    else
                    {
                        groupObj.Groups?.Clear();
                    }

                }

            }



        }
        //保存树
        private void RecursionSaveTree(CustomEventGroup rootGroup, ObservableCollection<TreeNodeBaseViewModel> childViewModels)
        {
            // Same rebuild for custom event groups. Each node's Model must be a CustomEventGroup
            // for the Name assignment to succeed.
            if (rootGroup == null)
            {
                return;
            }

            CustomEventGroup mEventGroup = rootGroup;

            if (childViewModels == null || childViewModels.Count <= 0)
            {
                mEventGroup.Groups.Clear();
            }
            else
            {
                mEventGroup.Groups.Clear();

                foreach (var childViewModel in childViewModels)
                {
                    childViewModel.SaveModel();
                    var groupObj = childViewModel.Model as CustomEventGroup;
                    groupObj.Name = childViewModel.Name;
                    mEventGroup.Groups.Add(groupObj);

                    if (childViewModel.ChildViewModels?.Count > 0)
                    {
                        RecursionSaveTree(groupObj, childViewModel.ChildViewModels);
                    }
                    else
                    {
                        groupObj.Groups?.Clear();
                    }

                }

            }



        }

        /// <summary>
        /// TreeView选中项改变方法
        /// </summary>
        /// <param name="baseViewModel">TreeViewNode的BaseViewModel</param>
        public void SelectRowChanged(BaseViewModel baseViewModel)
        {
            // Invoke is called without a null check, so a handler must be assigned to
            // NotificationItemChanged before any selection change arrives.
            NotificationItemChanged.Invoke(baseViewModel);
        }



    }
}
