/*
 * Shows a gateway's tags as a tree of tag groups, each group with a grid of rows, and keeps those
 * rows current from the gateway channel. LoadModel builds the tree from TagServer; building each
 * tree node builds its group's grid, which registers that group's rows in TagViewModels by full
 * name. It then subscribes for changes. A background polling thread fetches subscribed messages
 * while the view is selected and queues them into GatewayTagChangedCollection, whose own thread
 * passes each message to TagChanged to update the matching rows. An initial read runs on a task,
 * writes go out through SetTagValue, and Dispose stops both loops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Message;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PublishSubscribe;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.Runner;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using System.Windows;
using System.Windows.Threading;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class GatewayTagViewModel : BaseCollectionViewModel<BaseViewModel>, IDisposable
    {
        /// <summary>
        /// OnTrick keeps looping while this is true; Dispose clears it.
        /// </summary>
        private bool _isAlive = true;

        /// <summary>
        /// Subscription id returned by the channel; throughout this class, a value at or below zero
        /// is treated as having no subscription.
        /// </summary>
        private int _subId;

        private bool _IsSelected;

        /// <summary>
        /// Changing the id first releases the previous subscription on the channel unless the
        /// previous id is -1; assigning the same id does nothing.
        /// </summary>
        private int SubId
        {
            get { return _subId; }
            set
            {
                if (value != _subId)
                {
                    if (_subId != -1)
                    {
                        Channel?.UnSubscribe(_subId);
                    }
                    _subId = value;
                    OnPropertyChanged("SubId");
                }
            }
        }

        protected override bool IsModelMap { get; set; }

        protected Thread ThreadRecieve { get; set; }

        internal IGatewayChannel Channel { get; set; }

        public GatewayTagChangedCollection TagChangedCollection { get; set; }

        public TagGroupTreeNodeViewModel CustomTreeViewModel { get; set; }

        public List<GatewayTagItemViewModel> CurrentShowRowsItem { get; set; } = new List<GatewayTagItemViewModel>();

        public string TokenId { get; set; } = "";

        /// <summary>
        /// Rows keyed by tag full name, filled by TagDataGridViewModel while the tree is built;
        /// TagChanged, InitTagValue and the subscription fallback read all look rows up here.
        /// </summary>
        public Dictionary<string, GatewayTagItemViewModel> TagViewModels { get; set; }

        internal TagServer TagServer { get; set; }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (value != _IsSelected)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// TagViewModels must exist and Channel and TagServer must be set before LoadModel, which
        /// fills the dictionary and subscribes; InitTagValue then reads values for the rows just
        /// registered.
        /// </summary>
        public GatewayTagViewModel(IGatewayChannel channel, TagServer tagServer)
        {
            TagViewModels = new Dictionary<string, GatewayTagItemViewModel>();
            Channel = channel;
            TagServer = tagServer;
            LoadModel();
            InitTagValue();
        }

        internal void ReSubscribe()
        {
            SubscribeTagChanged();
        }

        /// <summary>
        /// Asks the channel for a TagServer through the remote method "GetTagServer" with a 5000
        /// timeout argument; any exception is logged and gives null.
        /// </summary>
        private TagServer GetManager()
        {
            try
            {
                return Channel.ExecRemoteMethod<TagServer>("GetTagServer", null, null, 5000);
            }
            catch (Exception e)
            {
                Logger.WarnException(e);
                return null;
            }
        }

        /// <summary>
        /// 注销
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // Clearing _isAlive ends OnTrick at its next loop check, and disposing the
                // collection stops the consumer thread.
                _isAlive = false;
                TagChangedCollection?.Dispose();
                // Cleared so that a late TagChanged or InitTagValue finds no rows to update.
                TagViewModels.Clear();
                if (SubId > 0)
                {
                    // Unsubscribing runs on a task so Dispose does not wait on the channel; the
                    // lambda reads SubId when the task runs.
                    Task.Factory.StartNew(() => { Channel.UnSubscribe(SubId); });
                }
            }
            catch
            {
                // ignored
            }
        }

        public sealed override void LoadModel()
        {
            // Without a TagServer, nothing is built, subscribed or started.
            if (TagServer == null)
            {
                return;
            }
            // The tree must be built first because building it fills TagViewModels, which the
            // subscription fallback reads.
            LoadTreeAndDataGrid();
            SubscribeTagChanged();
            // The queue and its consumer thread are created only once, while a new polling thread
            // is started each time LoadModel runs.
            if (TagChangedCollection == null)
            {
                TagChangedCollection = new GatewayTagChangedCollection(this);
                TagChangedCollection.Start();
            }

            ThreadRecieve = new Thread(OnTrick)
            {
                IsBackground = true,
            };
            ThreadRecieve.Start(this);
        }

        /// <summary>
        /// Subscribes, and when the returned id is zero or negative, reads current values directly
        /// instead. It makes at most two reads and stops at the first non-null result; if both
        /// return null, the rows keep the values they were built with.
        /// </summary>
        private void SubscribeTagChanged()
        {
            SubId = Channel.Subscribe(GetSubSetting());
            if (SubId <= 0)
            {
                var tags = TagViewModels.Values.ToList();
                Dictionary<string, ValueItem> dic = null;
                for (int i = 0; i < 2; i++)
                {
                    dic = GetInitTags(tags);
                    if (dic != null)
                    {
                        break;
                    }
                }
                if (dic == null)
                {
                    return;
                }
                foreach (var tag in tags)
                {
                    // A name missing from the read result is skipped, so the other rows still
                    // update.
                    ValueItem value;
                    if (!dic.TryGetValue(tag.FullName, out value))
                    {
                        continue;
                    }
                    tag.Value = value.Value;
                    tag.TimeStamp = value.TimeStamp;
                    // Here quality is the DataQuality enum name from ToString, while the rows
                    // elsewhere use DataQualityDic; an undefined code shows as its number.
                    tag.DataQuality =  ((DataQuality) value.QualityStamp).ToString();
                }
                
            }
        }

        private Dictionary<string, ValueItem> GetInitTags(List<GatewayTagItemViewModel> tags)
        {
            // ToDictionary throws on a duplicate key, and the retry loop in SubscribeTagChanged
            // repeats only on a null result, not on an exception.
            var read = Channel.Read(tags.Select(t => t.FullName).ToList());
            if (read == null)
            {
                return null;
            }
            return read.ToDictionary(t=>t.Key, t=>t);
        }

        /// <summary>
        /// A fresh setting is built for each subscribe call, so the first subscription and every
        /// resubscription in OnTrick ask for the same pattern and cache mode.
        /// </summary>
        private PullSubSetting GetSubSetting()
        {
            return new PullSubSetting()
            {
                Source = "MELLARIA Gateway Tag",
                WildCardPatterns =new List<string>() { "Tag.*" },
                DataCacheMode = DataCacheMode.AllValue
            };
        }

        /// <summary>
        /// Polling loop on a background thread that fetches nothing until there is a positive SubId
        /// and the view is selected; until then it only wakes every 500 ms.
        /// </summary>
        private void OnTrick(object state)
        {
            while (_isAlive)
            {
                try
                {
                    if (SubId > 0 && IsSelected)
                    {
                        var tsm = Channel.GetSubscribedMessage(SubId);
                        if (tsm != null)
                        {
                            // A failed message triggers a resubscribe. A non-positive new id
                            // leaves the old SubId in place so the next pass tries again; a
                            // positive one replaces it and releases the old subscription through
                            // the SubId setter.
                            if (!tsm.Succeed)
                            {
                                var newSubId = Channel.Subscribe(GetSubSetting());
                                if (newSubId > 0)
                                {
                                    SubId = newSubId;
                                }
                            }
                            else
                            {
                                TagChangedCollection?.ReceiveCollection.Add(tsm);
                            }
                        }
                        else
                        {
                            // With no message, the wait is 5000 ms plus the 500 ms below, so
                            // polling slows to once every 5.5 seconds until data arrives.
                            Thread.Sleep(5000);
                        }
                    }
                    Thread.Sleep(500);
                }
                catch (Exception e)
                {
                    // Any exception is logged, and the loop pauses 2 seconds and carries on rather
                    // than ending.
                    Logger.WarnException(e);
                    Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// Passes messages from the polling thread to a separate consumer thread through a
        /// BlockingCollection, so TagChanged runs off the polling thread.
        /// </summary>
        public class GatewayTagChangedCollection : IDisposable
        {
            private readonly GatewayTagViewModel _viewModel;
            private BlockingCollection<SubscribedMessage> _receiveCollection;

            /// <summary>
            /// Created on first access.
            /// </summary>
            internal BlockingCollection<SubscribedMessage> ReceiveCollection => _receiveCollection ??
                                                                               (_receiveCollection =
                                                                                   new BlockingCollection<SubscribedMessage>());

            internal bool IsStarted { get; private set; }

            protected Thread ThreadRecieve { get; set; }

            public GatewayTagChangedCollection(GatewayTagViewModel viewModel)
            {
                _viewModel = viewModel;
            }

            /// <summary>
            /// A second Start while already started returns at once, so only one consumer thread is
            /// started until IsStarted is cleared.
            /// </summary>
            public void Start()
            {
                if (IsStarted)
                {
                    return;
                }
                IsStarted = true;
                ThreadRecieve = new Thread(this.Receive)
                {
                    IsBackground = true,
                };
                ThreadRecieve.Start(this);
            }

            public void Stop()
            {
                IsStarted = false;
                Dispose();
            }

            private void Receive(object obj)
            {
                while (IsStarted)
                {
                    try
                    {
                        SubscribedMessage message;
                        // TryTake does not block, so an empty queue is checked every 100 ms, with
                        // IsStarted tested between takes.
                        if (ReceiveCollection.TryTake(out message))
                        {
                            _viewModel?.TagChanged(message);
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WarnException(e);
                    }
                }
            }

            public void Dispose()
            {
                // Clearing IsStarted ends Receive at its next check; messages still queued are not
                // processed.
                IsStarted = false;
                _receiveCollection?.Dispose();
            }
        }

        /// <summary>
        /// Grid for one tag group, built when that group's tree node loads its model.
        /// </summary>
        public class TagDataGridViewModel : CustomDataGridViewModel
        {
            public GatewayTagViewModel TagGroupViewModel { get; set; }

            public TagDataGridViewModel(GatewayTagViewModel tagGroupViewModel, TagGroup tagGroup)
            {
                Model = tagGroup;
                TagGroupViewModel = tagGroupViewModel;
                if (tagGroup.Tags.Count > 0)
                {
                    foreach (var tag in tagGroup.Tags)
                    {
                        // System tags whose ExtendedDomain is "DISABLE", in any letter case, are
                        // left out; every other tag, system or not, gets a row.
                        if (tag.IsSysTag)
                        {
                            if (tag.ExtendedDomain?.ToUpper() == "DISABLE")
                            {
                                continue;
                            }
                        }
                        var tagViewModel = new GatewayTagItemViewModel(tag, TagGroupViewModel);
                        AddChild(tagViewModel);
                        // Only the first row for a full name is registered, so a later row with
                        // the same name stays in its grid but never receives updates.
                        if (!TagGroupViewModel.TagViewModels.ContainsKey(tag.FullName))
                        {
                            TagGroupViewModel.TagViewModels.Add(tag.FullName, tagViewModel);
                        }
                    }
                }
                HiddenToolPanel = true;
            }
        }

        /// <summary>
        /// The outer tree node has no model and only holds the root node built from RootTagGroup;
        /// constructing each node also builds its grid and registers its rows.
        /// </summary>
        private void LoadTreeAndDataGrid()
        {
            CustomTreeViewModel = new TagGroupTreeNodeViewModel();
            var root = new TagGroupTreeNodeViewModel(this, TagServer.RootTagGroup);
            RecursionCreateTree(root, TagServer.RootTagGroup.TagGroups);
            CustomTreeViewModel.AddChild(root);
            CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(root, true);
            if (CustomTreeViewModel?.ChildViewModels.Count > 0)
            {
                CustomTreeViewModel.ChildViewModels[0].AllowAddSameLevelNode = false;
                // Every node, root included, is then barred from rename and delete, and the root
                // cannot get sibling nodes.
                SetNodeReadOnly(CustomTreeViewModel.ChildViewModels);
            }
            AddChild(CustomTreeViewModel);
            // IsModify is reset after building so that loading does not count as an edit.
            IsModify = false;
        }

        private void SetNodeReadOnly(System.Collections.ObjectModel.ObservableCollection<TreeNodeBaseViewModel> listNodes)
        {
            foreach (var item in listNodes)
            {
                item.AllowReName = false;
                item.AllowDelete = false;

                if (item.ChildViewModels != null && item.ChildViewModels.Count != 0)
                {
                    SetNodeReadOnly(item.ChildViewModels);
                }
            }
        }

        //递归生成树节点
        private void RecursionCreateTree(TagGroupTreeNodeViewModel parentTreeNode, Common.Collection.ObjectCollection<TagGroup, TagGroup> childTagGroups)
        {
            // Depth-first: each child node is attached to its parent before its own children are
            // created.
            if (parentTreeNode == null)
            {
                return;
            }
            if (childTagGroups == null || childTagGroups.Count <= 0)
            {
                return;
            }
            foreach (var child in childTagGroups)
            {
                var childTreeNode = new TagGroupTreeNodeViewModel(this, child);
                parentTreeNode.AddChild(childTreeNode);
                if (child.TagGroups?.Count > 0)
                {
                    RecursionCreateTree(childTreeNode, child.TagGroups);
                }
            }
        }

        public override void SaveModel()
        {
        }

        /// <summary>
        /// Runs on the consumer thread. Entries whose names are not in TagViewModels are ignored;
        /// each remaining entry is tried as a PropertyMsg, then as a ValueMsg, and any other
        /// message type is skipped.
        /// </summary>
        internal void TagChanged(SubscribedMessage message)
        {
            if (message?.Data != null)
            {
                foreach (var msg in message.Data)
                {
                    if (TagViewModels.ContainsKey(msg.FullName))
                    {
                        var msgPropertyMsg = msg as PropertyMsg;
                        if (msgPropertyMsg != null)
                        {
                            TagViewModels[msgPropertyMsg.FullName].SetPropertyValue(msgPropertyMsg);
                        }
                        else
                        {
                            var msgValueMsg = msg as ValueMsg;
                            if (msgValueMsg != null)
                            {
                                TagViewModels[msgValueMsg.FullName].SetValueChange(msgValueMsg);
                            }
                        }
                    }
                }
            }
        }

        internal void SetTagValue(string fullName, object value)
        {
            // With no channel nothing is written; write failures are logged at Info level with the
            // message only and are not reported to the caller.
            if (Channel != null)
            {
                try
                {
                    var valueItem = new ValueItem(fullName, value);
                    Channel.Write(valueItem);
                }
                catch (Exception e)
                {
                    Logger.Info(e.Message);
                }
            }
        }

        /// <summary>
        /// Reads every registered row on a task so the constructor returns at once; InitValue then
        /// keeps a row's value if a newer one has already arrived through the subscription.
        /// </summary>
        private void InitTagValue()
        {
            if (Channel == null || TagViewModels == null)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                var readValues = Channel.Read(TagViewModels.Keys.ToList());
                if (readValues != null)
                {
                    foreach (var item in readValues)
                    {
                        // A failure on one row is swallowed, so the remaining rows are still
                        // initialised.
                        try
                        {
                            if (TagViewModels.ContainsKey(item.Key))
                            {
                                TagViewModels[item.Key].InitValue(item);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            });
        }
    }
}
