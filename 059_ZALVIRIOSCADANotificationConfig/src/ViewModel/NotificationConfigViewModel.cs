/*
 * Edits one notification item as a detached form. The constructor copies fields from the email,
 * SMS or voice item it is given into its own properties. The user changes them through the
 * property grid and three picker commands, and Save writes the same fields back to the item.
 * Contents and Receives are raw lists whose setters rebuild the comma-joined display strings the
 * grid shows. The sender and receiver pickers collect resource collections into a name-keyed
 * dictionary, open a browser dialog over it and store the chosen path. Many setters also set
 * IsModify, and SendOption and VoiceType raise OptionChanged.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Notification;
using ZALVIRIO.SCADA.Notification.Helper;
using ZALVIRIO.SCADA.NotificationConfig.View;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.ResourceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using UIAttribute = ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.VariableBrowser;
using ZALVIRIO.SCADA.VariableBrowser.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class NotificationConfigViewModel : UIModel
    {
        #region Properties
        /// <summary>
        /// The item being edited. The constructor reads from it and Save writes back to it,
        /// choosing fields by its concrete type.
        /// </summary>
        internal NotificationBaseItemViewModel ItemViewModel { get; set; }

        private IUICommand _chooseContentCmd;
        /// <summary>
        /// Bound by name through CommandName on both ContentsDisplay and SpeechDisplay. The
        /// constructor assigns it, and the setter only notifies when the reference changes.
        /// </summary>
        public IUICommand ChooseContentCmd
        {
            get
            {
                return this._chooseContentCmd;
            }
            set
            {
                if (value != this._chooseContentCmd)
                {
                    this._chooseContentCmd = value;
                    OnPropertyChanged(() => ChooseContentCmd);
                }
            }
        }

        private IUICommand _chooseSenderCmd;
        /// <summary>
        /// Bound by name through CommandName on Sender. It runs ChooseSender.
        /// </summary>
        public IUICommand ChooseSenderCmd
        {
            get
            {
                return this._chooseSenderCmd;
            }
            set
            {
                if (value != this._chooseSenderCmd)
                {
                    this._chooseSenderCmd = value;
                    OnPropertyChanged(() => ChooseSenderCmd);
                }
            }
        }

        private IUICommand _chooseReceivesCmd;
        /// <summary>
        /// Bound by name through CommandName on ReceiveDisplay. It runs ChooseReceives.
        /// </summary>
        public IUICommand ChooseReceivesCmd
        {
            get
            {
                return this._chooseReceivesCmd;
            }
            set
            {
                if (value != this._chooseReceivesCmd)
                {
                    this._chooseReceivesCmd = value;
                    OnPropertyChanged(() => ChooseReceivesCmd);
                }
            }
        }

        private List<string> _contents;
        /// <summary>
        /// Raw content keys. The getter lazily creates an empty list, so reads never return null.
        /// The setter expects a non-null list because GetContentDisplay reads its Count. It puts
        /// the same derived text into both ContentsDisplay and SpeechDisplay, so email, SMS and
        /// voice items each show it through their own property.
        /// </summary>
        public List<string> Contents
        {
            get { return _contents ?? (_contents = new List<string>()); }
            set
            {
                _contents = value;
                ContentsDisplay = SpeechDisplay = GetContentDisplay(_contents);
            }
        }

        private List<string> _receives;
        /// <summary>
        /// Receiver paths. The setter expects a non-null list and joins it with commas into
        /// ReceiveDisplay: a list of 'a' and 'b' gives 'a,b', and an empty list gives an empty
        /// string.
        /// </summary>
        public List<string> Receives
        {
            get { return _receives ?? (_receives = new List<string>()); }
            set
            {
                _receives = value;
                ReceiveDisplay = string.Join(",", _receives);
            }
        }

        private string _contentsDisplay;
        /// <summary>
        /// Display-only text that the grid cannot edit. It is set through the Contents setter, and
        /// its button opens ChooseContents. Unlike SpeechDisplay, a change here does not set
        /// IsModify.
        /// </summary>
        [DisplayName("发送内容")]
        [ReadOnly(true)]
        [UIAttribute.StringType(UIAttribute.SelectorType.Button, CommandName = "ChooseContentCmd")]
        public string ContentsDisplay
        {
            get
            {
                return _contentsDisplay;
            }
            set
            {
                if (value != _contentsDisplay)
                {
                    _contentsDisplay = value;
                    OnPropertyChanged(() => ContentsDisplay);
                }
            }
        }

        private bool _containTitle;
        /// <summary>
        /// Copied from and back to every item type by the constructor and Save, and also handed to
        /// the content picker. Its setter does not set IsModify.
        /// </summary>
        public bool ContainTitle
        {
            get
            {
                return _containTitle;
            }
            set
            {
                if (value != _containTitle)
                {
                    _containTitle = value;

                    OnPropertyChanged(() => ContainTitle);
                }
            }
        }

        private string _receiveDisplay;
        /// <summary>
        /// Comma-joined form of Receives. The grid cannot edit it; it changes through the receiver
        /// picker, and any new value marks the form modified.
        /// </summary>
        [DisplayName("收件人")]
        [ReadOnly(true)]
        [UIAttribute.StringType(UIAttribute.SelectorType.Button, CommandName = "ChooseReceivesCmd")]
        public string ReceiveDisplay
        {
            get
            {
                return _receiveDisplay;
            }
            set
            {
                if (value != _receiveDisplay)
                {
                    _receiveDisplay = value;
                    OnPropertyChanged(() => ReceiveDisplay);
                    IsModify = true;
                }
            }
        }

        private string _sender;
        /// <summary>
        /// Path chosen in the resource browser. object.Equals makes the comparison null-safe, so
        /// the first non-null assignment counts as a change and sets IsModify.
        /// </summary>
        [DisplayName("发送设备")]
        [ReadOnly(true)]
        [UIAttribute.StringType(UIAttribute.SelectorType.Button, CommandName = "ChooseSenderCmd")]
        public string Sender
        {
            get { return _sender; }
            set
            {
                if (!Equals(_sender, value))
                {
                    _sender = value;
                    IsModify = true;
                    OnPropertyChanged(() => Sender);
                }
            }
        }

        private SendOption _sendOption;
        /// <summary>
        /// Copied only for email items. The new value is stored before OptionChanged runs, so a
        /// handler that reads the property already sees it.
        /// </summary>
        [DisplayName("发送模式")]
        public SendOption SendOption
        {
            get
            {
                return _sendOption;
            }
            set
            {
                if (_sendOption != value)
                {
                    _sendOption = value;
                    IsModify = true;
                    OptionChanged?.Invoke(_sendOption);
                    OnPropertyChanged(() => SendOption);
                }
            }
        }

        /// <summary>
        /// The Range attribute is metadata for validation by the UI. The setter itself stores any
        /// value, including zero or negatives. Only the email branches copy it.
        /// </summary>
        [DisplayName("间隔分钟")]
        [Range(1, int.MaxValue)]
        public int Interval
        {
            get
            {
                return _interval;
            }
            set
            {
                if (_interval != value)
                {
                    _interval = value;
                    IsModify = true;
                    OnPropertyChanged(() => Interval);
                }
            }
        }
        /// <summary>
        /// Stays at this default for non-email items, because only the email branch of the
        /// constructor overwrites it.
        /// </summary>
        private int _interval = 10;

        /// <summary>
        /// Same rules as Interval: the Range attribute is not enforced by the setter, the default
        /// is 10, and only email items copy it.
        /// </summary>
        [DisplayName("发送条数")]
        [Range(1, int.MaxValue)]
        public int Total
        {
            get
            {
                return _total;
            }
            set
            {
                if (_total != value)
                {
                    _total = value;
                    IsModify = true;
                    OnPropertyChanged(() => Total);
                }
            }
        }
        private int _total = 10;

        private bool _isLoop;
        /// <summary>
        /// Voice-only setting, copied by the voice branches of the constructor and Save.
        /// </summary>
        [DisplayName("循环播放")]
        public bool IsLoop
        {
            get
            {
                return _isLoop;
            }
            set
            {
                if (_isLoop != value)
                {
                    _isLoop = value;
                    IsModify = true;
                    OnPropertyChanged(() => IsLoop);
                }
            }
        }

        private VoiceType _voiceType;
        /// <summary>
        /// Voice-only setting. Like SendOption, it stores the value first and then raises
        /// OptionChanged with it.
        /// </summary>
        [DisplayName("模式")]
        public VoiceType VoiceType
        {
            get
            {
                return _voiceType;
            }
            set
            {
                if (_voiceType != value)
                {
                    _voiceType = value;
                    IsModify = true;
                    OptionChanged?.Invoke(_voiceType);
                    OnPropertyChanged(() => VoiceType);
                }
            }
        }

        private string _voiceFile;
        /// <summary>
        /// Voice-only file path, edited with a file selector. The string comparison in the setter
        /// is ordinal.
        /// </summary>
        [DisplayName("声音文件")]
        [UIAttribute.StringType(UIAttribute.SelectorType.File)]
        public string VoiceFile
        {
            get
            {
                return _voiceFile;
            }
            set
            {
                if (_voiceFile != value)
                {
                    _voiceFile = value;
                    IsModify = true;
                    OnPropertyChanged(() => VoiceFile);
                }
            }
        }

        private string _speechDisplay;
        /// <summary>
        /// Voice counterpart of ContentsDisplay. The Contents setter keeps it in step, and it opens
        /// the same ChooseContentCmd. Unlike ContentsDisplay it has no ReadOnly attribute, and a
        /// change marks the form modified.
        /// </summary>
        [DisplayName("语音播报")]
        [UIAttribute.StringType(UIAttribute.SelectorType.Button, CommandName = "ChooseContentCmd")]
        public string SpeechDisplay
        {
            get
            {
                return _speechDisplay;
            }
            set
            {
                if (value != _speechDisplay)
                {
                    _speechDisplay = value;
                    OnPropertyChanged(() => SpeechDisplay);
                    IsModify = true;
                }
            }
        }

        #endregion

        #region Event
        /// <summary>
        /// Raised with the new SendOption or VoiceType value, boxed as object, so handlers tell the
        /// two apart by type. The null-conditional invoke allows no subscriber.
        /// </summary>
        public Action<object> OptionChanged;
        #endregion

        #region Method
        /// <summary>
        /// Turns content keys into readable text. Each key found in ContentHelper.ContentsDic is
        /// replaced by its value, any other entry is kept as it is, and the results are joined with
        /// commas. For example, if the dictionary maps 'k1' to 'Name1' and has no 'x', the list
        /// ['k1','x'] gives 'Name1,x'. An empty list gives an empty string.
        /// </summary>
        private string GetContentDisplay(List<string> contents)
        {
            if (contents.Count <= 0)
            {
                return string.Empty;
            }
            List<string> list = new List<string>();
            foreach (var content in contents)
            {
                if (ContentHelper.ContentsDic.ContainsKey(content))
                {
                    list.Add(ContentHelper.ContentsDic[content]);
                }
                else
                {
                    list.Add(content);
                }
            }
            return string.Join(",", list);
        }
        #endregion

        /// <summary>
        /// Notice type copied from the item. ModelSendSource matches it against two display names
        /// to decide which resource group the sender picker lists.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// The commands are created before the type-specific copy. The copy goes through the
        /// property setters, so it fires change notifications, refreshes the display strings and
        /// can set IsModify. Items of none of the three types only get ContainTitle.
        /// </summary>
        public NotificationConfigViewModel(NotificationBaseItemViewModel itemViewModel)
        {
            ItemViewModel = itemViewModel;
            TypeName = itemViewModel.NoticeType;
            // 绑定命令
            this.ChooseContentCmd = new UICommand(new DelegateCommand(ChooseContents),
                () => { return true; }, null, "...")
            {
                // Each command's can-execute lambda returns true, so all three buttons stay
                // enabled, and each shows the '...' label as a plain button.
                DisplayMode = DisplayMode.BaseButton
            };

            this.ChooseSenderCmd = new UICommand(new DelegateCommand(ChooseSender),
                () => { return true; }, null, "...")
            {
                DisplayMode = DisplayMode.BaseButton
            };

            this.ChooseReceivesCmd = new UICommand(new DelegateCommand(ChooseReceives),
                () => { return true; }, null, "...")
            {
                DisplayMode = DisplayMode.BaseButton
            };
            // The branches are exclusive and checked in this order. Email items carry six fields,
            // SMS items three and voice items four.
            if (itemViewModel is NotificationEmailItemViewModel emailVM)
            {
                Contents = emailVM.Contents;
                Receives = emailVM.Receives;
                Sender = emailVM.Sender;
                SendOption = emailVM.SendOption;
                Interval = emailVM.Interval;
                Total = emailVM.Total;
            }
            else if (itemViewModel is NotificationSMSItemViewModel smsVM)
            {
                Contents = smsVM.Contents;
                Receives = smsVM.Receives;
                Sender = smsVM.Sender;
            }
            else if (itemViewModel is NotificationVoiceItemViewModel voiceVM)
            {
                this.IsLoop = voiceVM.IsLoop;
                this.VoiceType = voiceVM.VoiceType;
                this.VoiceFile = voiceVM.VoiceFile;
                this.Contents = voiceVM.Contents;
            }
            // Runs for every item type, after the branch.
            ContainTitle = ItemViewModel.ContainTitle;
        }

        /// <summary>
        /// Mirrors the constructor. ContainTitle is written for any item, then only the fields that
        /// the item's concrete type carried in. Properties this form holds but the item type does
        /// not use, such as Interval for an SMS item, are not written.
        /// </summary>
        public void Save()
        {
            ItemViewModel.ContainTitle = ContainTitle;
            if (ItemViewModel is NotificationEmailItemViewModel emailVM)
            {
                emailVM.Contents = Contents;
                emailVM.Receives = Receives;
                emailVM.Sender = Sender;
                emailVM.SendOption = SendOption;
                emailVM.Interval = Interval;
                emailVM.Total = Total;
            }
            else if (ItemViewModel is NotificationSMSItemViewModel smsVM)
            {
                smsVM.Contents = Contents;
                smsVM.Receives = Receives;
                smsVM.Sender = Sender;
            }
            else if (ItemViewModel is NotificationVoiceItemViewModel voiceVm)
            {
                voiceVm.IsLoop = IsLoop;
                voiceVm.VoiceType = VoiceType;
                voiceVm.VoiceFile = VoiceFile;
                voiceVm.Contents = Contents;
            }
        }

        #region Command

        /// <summary>
        /// Walks a view-model tree and maps each node's FullName to the ChildViewModels of its data
        /// grid. Each DataCollection must be a CustomDataGridViewModel, since the 'as' result is
        /// dereferenced directly. The root is guarded by ContainsKey, but children are added with
        /// Add, which throws on a repeated name. Recursing into a child finds it already present
        /// and only adds its children.
        /// </summary>
        private void ViewModelSendSource(Dictionary<string, object> source, TreeNodeViewModel treeNode)
        {
            if (treeNode != null)
            {
                if (!source.ContainsKey(treeNode.FullName))
                {
                    source.Add(treeNode.FullName, (treeNode.DataCollection as CustomDataGridViewModel).ChildViewModels);
                }
                foreach (TreeNodeBaseViewModel child in treeNode.ChildViewModels)
                {
                    source.Add(child.FullName, (child.DataCollection as CustomDataGridViewModel).ChildViewModels);
                    if (child.ChildViewModels.Count != 0)
                    {
                        ViewModelSendSource(source, child as TreeNodeViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the two recognised type names to the group names 'Email' and 'SMS'. Any other name
        /// leaves groupName empty, so only a group with an empty Name would match. The loop stops
        /// at the first group whose name matches, whatever its type. An SMS or email group is
        /// collected, and any other type ends the search with nothing added. A null root leaves
        /// source empty.
        /// </summary>
        private void ModelSendSource(Dictionary<string, object> source, ObjectCollection<ResourceGroup, BaseResource> rootGroup, string sourceName)
        {
            string groupName = string.Empty;
            switch (sourceName)
            {
                case "邮箱":
                    groupName = "Email";
                    break;

                case "短信":
                    groupName = "SMS";
                    break;
            }
            if (rootGroup != null)
            {
                foreach (BaseResource item in rootGroup)
                {
                    if (item.Name != groupName)
                    {
                        continue;
                    }
                    if (item is SMSResourceGroup sMSResourceGroup)
                    {
                        GetSMSSource(source, sMSResourceGroup, null);
                        break;
                    }
                    if (!(item is EmailResourceGroup emailResourceGroup))
                    {
                        break;
                    }
                    GetEmailSource(source, emailResourceGroup, null);
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the content picker seeded with the dictionary, the current keys and ContainTitle.
        /// The chosen keys are stored only when the dialog reports true. Through the Contents
        /// setter this also refreshes both display strings, and cancelling keeps the old list.
        /// </summary>
        private object ChooseContents(object[] paremeters)
        {
            ContentsViewModel vm = new ContentsViewModel(ContentHelper.ContentsDic, Contents, ContainTitle);
            ContentsView content = new ContentsView(vm);
            if (ScadaWorkbenchManager.ShowWindow(content.CreatSetting("选择内容")).Value)
            {
                Contents = vm.ChooseContents;
                IsModify = true;
            }
            return null;
        }

        /// <summary>
        /// Picks the sending resource (an e-mail or SMS resource, by TypeName) from the project's
        /// resources in the variable browser.
        /// </summary>
        private object ChooseSender(object[] paremeters)
        {
            // Uses the first ResourceServer plug-in. If there is none, the null-conditional chain
            // passes null and ModelSendSource adds nothing.
            var resourceServer = ServerHostManager.GetServerHost().Project.PlugIns.OfType<ResourceServer>().FirstOrDefault();
            Dictionary<string, object> source = new Dictionary<string, object>();
            ModelSendSource(source, resourceServer?.RootGroup?.ResourceGroups, TypeName);
            // Both resource types get column maps, so the browser can show whichever type the
            // matched group holds. The default, non view-model property names are used, matching
            // the model collections that ModelSendSource puts into source.
            Dictionary<Type, SourceTypeModel> sourceType = new Dictionary<Type, SourceTypeModel>
            {
                { typeof(EmailResource), new SourceTypeModel { ColAndProperty = GetEmailColName() } },
                { typeof(SMSResource), new SourceTypeModel { ColAndProperty = GetSmsColName() } }
            };
            // The current Sender is passed as the initial selection. A null result means the
            // dialog was not confirmed, and Sender is left unchanged.
            string path = BrowseResource(source, sourceType, Sender, "发送设备");
            if (path != null)
            {
                Sender = path;
            }
            return null;
        }

        /// <summary>
        /// Picks a contact (or a contact group) from the project's contacts as the receiver.
        /// </summary>
        private object ChooseReceives(object[] paremeters)
        {
            var resourceServer = ServerHostManager.GetServerHost().Project.PlugIns.OfType<ResourceServer>().FirstOrDefault();
            Dictionary<string, object> source = new Dictionary<string, object>();
            // Only the first ContactGroup among the root groups is used. GetContacSource then adds
            // it and all of its nested groups.
            var contactGroup = resourceServer?.RootGroup?.ResourceGroups.OfType<ContactGroup>().FirstOrDefault();
            if (contactGroup != null)
            {
                GetContacSource(source, contactGroup, null);
            }
            Dictionary<Type, SourceTypeModel> sourceType = new Dictionary<Type, SourceTypeModel>
            {
                { typeof(Contact), new SourceTypeModel { ColAndProperty = GetContacColName() } }
            };
            // Only the first receiver is preselected, and a confirmed choice replaces the whole
            // list with that one path, so the Receives setter rebuilds ReceiveDisplay. For
            // example, receivers ['a','b'] and a pick of 'c' leave ['c'].
            string path = BrowseResource(source, sourceType, Receives.FirstOrDefault(), "收件人");
            if (path != null)
            {
                Receives = new List<string> { path };
            }
            return null;
        }

        /// <summary>
        /// Shows a 600 by 400 browser dialog, centred on screen, over source. It returns the
        /// selected Path only when the dialog result converts to true. Convert.ToBoolean turns a
        /// null result into false, so closing the dialog without confirming returns null.
        /// </summary>
        private string BrowseResource(Dictionary<string, object> source, Dictionary<Type, SourceTypeModel> sourceType, string path, string title)
        {
            VariableBrowserWindow window = new VariableBrowserWindow();
            window.Init(source, sourceType, path, true, true);
            if (Convert.ToBoolean(ScadaWorkbenchManager.ShowWindow(new MellariaWindowSetting
            {
                Title = title,
                Height = 400,
                Width = 600,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = window
            })))
            {
                return window.Path;
            }
            return null;
        }

        #region 数据源
        /// <summary>
        /// Has two modes: with a tree node it walks view models, and otherwise it walks the
        /// ContactGroup model, mapping each group's FullName to its Contacts. The top group is
        /// guarded by ContainsKey, while children use Add, which throws on a repeated name. For a
        /// group R whose child C holds G: the first call adds R and C and recurses on C, which
        /// finds C present, adds G, and stops because G has no subgroups. With both arguments null
        /// it adds nothing.
        /// </summary>
        private void GetContacSource(Dictionary<string, object> source, ContactGroup contactGroups, TreeNodeViewModel treeNode)
        {
            if (treeNode != null)
            {
                if (!source.ContainsKey(treeNode.FullName))
                {
                    source.Add(treeNode.FullName, (treeNode.DataCollection as ContactsViewModel).ChildViewModels);
                }
                foreach (TreeNodeBaseViewModel child in treeNode.ChildViewModels)
                {
                    source.Add(child.FullName, (child.DataCollection as ContactsViewModel).ChildViewModels);
                    if (child.ChildViewModels.Count != 0)
                    {
                        GetContacSource(source, null, child as TreeNodeViewModel);
                    }
                }
            }
            else if (contactGroups != null)
            {
                if (!source.ContainsKey(contactGroups.FullName))
                {
                    source.Add(contactGroups.FullName, contactGroups.Contacts);
                }
                foreach (ContactGroup child2 in contactGroups.ContactGroups)
                {
                    source.Add(child2.FullName, child2.Contacts);
                    if (child2.ContactGroups.Count != 0)
                    {
                        GetContacSource(source, child2, null);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike GetContacSource, the model branch adds only the given group's Emails and does not
        /// descend into nested groups. It needs a non-null group whenever treeNode is null, because
        /// it reads the group's FullName. The tree branch expects every DataCollection to be
        /// EmailResItems.
        /// </summary>
        private void GetEmailSource(Dictionary<string, object> source, EmailResourceGroup groups, TreeNodeViewModel treeNode)
        {
            if (treeNode != null)
            {
                if (!source.ContainsKey(treeNode.FullName))
                {
                    source.Add(treeNode.FullName, (treeNode.DataCollection as EmailResItems).ChildViewModels);
                }
                foreach (TreeNodeBaseViewModel child in treeNode.ChildViewModels)
                {
                    source.Add(child.FullName, (child.DataCollection as EmailResItems).ChildViewModels);
                    if (child.ChildViewModels.Count != 0)
                    {
                        GetEmailSource(source, null, child as TreeNodeViewModel);
                    }
                }
            }
            else if (!source.ContainsKey(groups.FullName))
            {
                source.Add(groups.FullName, groups.Emails);
            }
        }

        /// <summary>
        /// Same shape as GetEmailSource, over SMS groups. The model branch maps the group's
        /// FullName to its ShortMessages once, without descending into nested groups. The tree
        /// branch expects SMSResItems collections.
        /// </summary>
        private void GetSMSSource(Dictionary<string, object> source, SMSResourceGroup groups, TreeNodeViewModel treeNode)
        {
            if (treeNode != null)
            {
                if (!source.ContainsKey(treeNode.FullName))
                {
                    source.Add(treeNode.FullName, (treeNode.DataCollection as SMSResItems).ChildViewModels);
                }
                foreach (TreeNodeBaseViewModel child in treeNode.ChildViewModels)
                {
                    source.Add(child.FullName, (child.DataCollection as SMSResItems).ChildViewModels);
                    if (child.ChildViewModels.Count != 0)
                    {
                        GetSMSSource(source, null, child as TreeNodeViewModel);
                    }
                }
            }
            else if (!source.ContainsKey(groups.FullName))
            {
                source.Add(groups.FullName, groups.ShortMessages);
            }
        }
        #endregion

        #region Dictionary
        /// <summary>
        /// Maps each browser column header to the property it reads. isViewModel picks the
        /// view-model property names, and the default picks the model names, which here are the
        /// plural Phones and Emails.
        /// </summary>
        private Dictionary<string, string> GetContacColName(bool isViewModel = false)
        {
            if (isViewModel)
            {
                return new Dictionary<string, string>()
                {
                    { "名称","Name"},
                    { "电话","Phone"},
                    { "邮箱","Email"},
                    { "描述","Description"}
                };
            }
            else
            {
                return new Dictionary<string, string>()
                {
                    { "名称","Name"},
                    { "电话","Phones"},
                    { "邮箱","Emails"},
                    { "描述","Description"}
                };
            }
        }

        /// <summary>
        /// Same pattern for email resources. The two variants differ only in the account and server
        /// property names.
        /// </summary>
        private Dictionary<string, string> GetEmailColName(bool isViewModel = false)
        {
            if (isViewModel)
            {
                return new Dictionary<string, string>()
                {
                    { "名称","Name"},
                    { "邮箱账号","UserName"},
                    { "发送服务器","Ip"},
                    { "描述","Description"}
                };
            }
            else
            {
                return new Dictionary<string, string>()
                {
                    { "名称","Name"},
                    { "邮箱账号","AccountNumber"},
                    { "发送服务器","ServerIP"},
                    { "描述","Description"}
                };
            }
        }

        /// <summary>
        /// By default the serial and transfer columns read the raw config properties, and with
        /// isViewModel they read the string forms.
        /// </summary>
        private Dictionary<string, string> GetSmsColName(bool isViewModel = false)
        {
            if (isViewModel)
            {
                return new Dictionary<string, string>()
                {
                    { "名称","Name"},
                    { "串口配置","SerialConfigStr"},
                    { "传输配置","TransferConfigStr"},
                    { "描述","Description"}
                };
            }
            else
            {
                return new Dictionary<string, string>()
                {
                    { "名称","Name"},
                    { "串口配置","SerialConfig"},
                    { "传输配置","TransferConfig"},
                    { "描述","Description"}
                };
            }
        }
        #endregion

        /// <summary>
        /// Looks up the module registered under tabName and returns the workbench view for its
        /// device type. It returns null when the workbench has no view for that type.
        /// </summary>
        private FrameworkElement GetOpenView(string tabName)
        {
            ModuleSysInfo moduleSysInfo = ServerHostManager.GetModuleSysInfos()[tabName];
            if (!ScadaWorkbenchManager.HasView(moduleSysInfo.DevType))
            {
                return null;
            }
            FrameworkElement view = ScadaWorkbenchManager.GetView(moduleSysInfo.DevType);
            return view;
        }
        #endregion
    }
}
