/*
 * Edits resource-configuration data through view models that copy values out of model objects in
 * LoadModel and write them back in SaveModel, setting IsModify whenever a property setter sees a
 * new value. TransferConfigViewModel maps the flat fields of a TransferConfig. TreeNodeViewModel
 * turns one resource group into a tree node, choosing an icon and a child collection view model by
 * the group's runtime type and handing saves to that collection. ContactsViewModel holds one
 * ContactViewModel row per Contact; it creates, removes, imports and exports rows, and on save
 * rebuilds the contact collection from those rows. ContactViewModel exposes the first phone and
 * first email of a contact as plain columns, so its LoadModel must build Phones and Emails before
 * those columns are read.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    /// <summary>
    /// 传输配置的ViewModel
    /// </summary>
    public class TransferConfigViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for EnableLongSMS. Like every setter in this class, the property raises
        /// change notification and sets IsModify only when the new value differs from the stored
        /// one.
        /// </summary>
        private bool _enableLongSMS;
        /// <summary>
        /// 启用长短信
        /// </summary>
        [System.ComponentModel.DisplayName("长短信发送")]
        public bool EnableLongSMS
        {
            get
            {
                return _enableLongSMS;
            }
            set
            {
                if (_enableLongSMS != value)
                {
                    _enableLongSMS = value;
                    IsModify = true;
                    OnPropertyChanged("EnableLongSMS");
                }
            }
        }
        private bool _enableGroup;
        /// <summary>
        /// 分组传输
        /// </summary>
        [System.ComponentModel.DisplayName("使用分组传输")]
        public bool EnableGroup
        {
            get
            {
                return _enableGroup;
            }
            set
            {
                if (_enableGroup != value)
                {
                    _enableGroup = value;
                    IsModify = true;
                    OnPropertyChanged("EnableGroup");
                }
            }
        }
        /// <summary>
        /// 重复次数
        /// </summary>
        [System.ComponentModel.DisplayName("重试次数")]
        public int ReapeatTimes
        {
            get
            {
                return _reapeatTimes;
            }
            set
            {
                if (_reapeatTimes != value)
                {
                    _reapeatTimes = value;
                    IsModify = true;
                    OnPropertyChanged("ReapeatTimes");
                }
            }
        }
        /// <summary>
        /// Backing field for EncodingWay; the value is copied unchanged between this view model and
        /// TransferConfig in both directions.
        /// </summary>
        private EncodingWay _encodingWay;
        /// <summary>
        /// 编码方式
        /// </summary>
        [System.ComponentModel.DisplayName("编码方式")]
        public EncodingWay EncodingWay
        {
            get
            {
                return _encodingWay;
            }
            set
            {
                if (_encodingWay != value)
                {
                    _encodingWay = value;
                    IsModify = true;
                    OnPropertyChanged("EncodingWay");
                }
            }
        }
        /// <summary>
        /// 等待响应时间
        /// </summary>
        [System.ComponentModel.DisplayName("等待应答时间(ms)")]
        public int WaitResponse
        {
            get
            {
                return _waitResponse;
            }
            set
            {
                if (value != _waitResponse)
                {
                    _waitResponse = value;
                    IsModify = true;
                    OnPropertyChanged("WaitResponse");
                }
            }
        }
        /// <summary>
        /// 每组等待响应时间
        /// </summary>
        [System.ComponentModel.DisplayName("每组等待时间(ms)")]
        public int GroupWaitResponse
        {
            get
            {
                return _groupWaitResponse;
            }
            set
            {
                if (_groupWaitResponse != value)
                {
                    _groupWaitResponse = value;
                    IsModify = true;
                    OnPropertyChanged("GroupWaitResponse");
                }
            }
        }
        /// <summary>
        /// Backing field for GroupDataLength, the size of each group when grouped transfer is on;
        /// it starts at 0 and gets its real value only in LoadModel.
        /// </summary>
        private int _groupDataLength;
        /// <summary>
        /// 启用分组传输模式时：分组数据大小
        /// </summary>
        [System.ComponentModel.DisplayName("每组数据长度")]
        public int GroupDataLength
        {
            get
            {
                return _groupDataLength;
            }
            set
            {
                if (_groupDataLength != value)
                {
                    _groupDataLength = value;
                    IsModify = true;
                    OnPropertyChanged("GroupDataLength");
                }
            }
        }
        /// <summary>
        /// Initial values of ReapeatTimes, WaitResponse and GroupWaitResponse, all overwritten by
        /// LoadModel. Loading goes through the setters, so a stored value that differs from one of
        /// these also sets IsModify during loading; for example, a stored WaitResponse of 500
        /// against the initial 10.
        /// </summary>
        private int _reapeatTimes = 1;
        private int _waitResponse = 10;
        private int _groupWaitResponse = 10;
        /// <summary>
        /// Stores the config as Model and loads it at once, so the properties reflect the config as
        /// soon as the object exists.
        /// </summary>
        public TransferConfigViewModel(TransferConfig config)
        {
            Model = config;
            LoadModel();
        }
        public override void LoadModel()
        {
            // Expects Model to be a TransferConfig; SaveModel writes the same seven fields back.
            var transferConfig = Model as TransferConfig;
            GroupDataLength = transferConfig.GroupDataLength;
            GroupWaitResponse = transferConfig.GroupWaitResponse;
            WaitResponse = transferConfig.WaitResponse;
            EncodingWay = transferConfig.EncodingWay;
            ReapeatTimes = transferConfig.ReapeatTimes;
            EnableLongSMS = transferConfig.EnableLongSMS;
            EnableGroup = transferConfig.EnableGroup;
        }
        /// <summary>
        /// Copies every edited property back onto the same TransferConfig instance the constructor
        /// received; it does not reset IsModify.
        /// </summary>
        public override void SaveModel()
        {
            var transferConfig = Model as TransferConfig;
            transferConfig.GroupDataLength = GroupDataLength;
            transferConfig.GroupWaitResponse = GroupWaitResponse;
            transferConfig.WaitResponse = WaitResponse;
            transferConfig.EncodingWay = EncodingWay;
            transferConfig.ReapeatTimes = ReapeatTimes;
            transferConfig.EnableLongSMS = EnableLongSMS;
            transferConfig.EnableGroup = EnableGroup;
        }
    }

    /// <summary>
    /// A tree node for either the resource server root or one resource group. A group node keeps a
    /// typed child collection view model that also serves as its DataCollection.
    /// </summary>
    public class TreeNodeViewModel : TreeNodeBaseViewModel
    {
        /// <summary>
        /// 资源服务
        /// </summary>
        public ResourceServer ResourceServer { get; set; } = null;

        protected override bool IsModelMap { get; set; } = true;
        /// <summary>
        /// Root-node constructor. It uses the ResourceServer itself as the model and fixes the name
        /// to "Resource". It does not call LoadModel, so no DataCollection is built for this node.
        /// </summary>
        public TreeNodeViewModel(ResourceServer resourceServer)
        {
            ResourceServer = resourceServer;
            Model = resourceServer;
            Name = "Resource";
        }

        public ResourceServerViewModel ResourceServerViewModel { get; set; }
        /// <summary>
        /// 提供树节点的资源数据
        /// </summary>
        /// <param name="resourceServerViewModel"></param>
        /// <param name="group"></param>
        public TreeNodeViewModel(ResourceServerViewModel resourceServerViewModel, BaseResource group)
        {
            // Picks the icon from the group's runtime type. A MesConfigGroup, or any other type,
            // matches no branch and keeps whatever TreeItemIcon already holds.
            if (group is ContactGroup)
            {
                TreeItemIcon = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/UserGroup.svg";
            }
            else if (group is EmailResourceGroup)
            {
                TreeItemIcon = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Email.svg";
            }
            else if (group is SMSResourceGroup)
            {
                TreeItemIcon = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/SMS.svg";
            }
            else if (group is ConnectionStrResourceGroup)
            {
                TreeItemIcon = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/ResDatabase.svg";
            }

            // Model must be set before LoadModel, which reads it to decide which child collection
            // to build.
            Model = group;
            ResourceServerViewModel = resourceServerViewModel;
            LoadModel();
        }

        public ContactsViewModel ContactsViewModel { get; set; }
        public EmailResItems EmailResItems { get; set; }
        public SMSResItems SMSResItems { get; set; }
        public CustomDataGridView MesDataGridView { get; set; }
        public ConnectStrItemsViewModel ConnectItems { get; set; }
        public MesResourceItemsViewModel MesResourceItemsViewModel { get; set; }

        public override void LoadModel()
        {
            // Tries the group types in a fixed order and stops at the first match. Each match sets
            // Name, wraps the group's item collection in the matching items view model and makes
            // that the DataCollection. A model of none of these types leaves DataCollection
            // unchanged.
            var contactGroup = Model as ContactGroup;
            if (contactGroup != null)
            {
                Name = contactGroup.Name;
                ContactsViewModel = new ContactsViewModel(contactGroup.Contacts);
                DataCollection = ContactsViewModel;
                return;
            }
            var emailgroup = Model as EmailResourceGroup;
            if (emailgroup != null)
            {
                Name = emailgroup.Name;
                EmailResItems = new EmailResItems(emailgroup.Emails);
                DataCollection = EmailResItems;
                return;
            }
            var smsgroup = Model as SMSResourceGroup;
            if (smsgroup != null)
            {
                Name = smsgroup.Name;
                SMSResItems = new SMSResItems(smsgroup.ShortMessages);
                DataCollection = SMSResItems;
                return;
            }
            var constr= Model as ConnectionStrResourceGroup;
            if (constr!=null)
            {
                Name = constr.Name;
                ConnectItems = new ConnectStrItemsViewModel(constr.ConnectionStrs);
                DataCollection = ConnectItems;
                return;
            }
            var mes = Model as MesConfigGroup;
            if (mes!=null)
            {
                Name = mes.Name;
                MesResourceItemsViewModel = new MesResourceItemsViewModel(mes.MesConfigs);
                DataCollection = MesResourceItemsViewModel;
            }
        }

        /// <summary>
        /// Saving a group node is delegated entirely to the child collection built in LoadModel.
        /// </summary>
        public override void SaveModel()
        {
            DataCollection.SaveModel();
        }

        /// <summary>
        /// A node created from this one is always an empty ContactGroup node sharing the same
        /// ResourceServerViewModel, whatever type of group this node holds.
        /// </summary>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            var result = new TreeNodeViewModel(ResourceServerViewModel, new ContactGroup());
            return result;
        }
    }


    /// <summary>
    /// 创建联系人CustomDataGridView的ViewModel
    /// </summary>
    public class ContactsViewModel : CustomDataGridViewModel
    {
        protected override bool IsModelMap { get; set; } = true;
        /// <summary>
        /// Hides the insert and batch-add toolbar buttons, leaving Add and Import as the ways to
        /// create rows, and loads the existing contacts immediately.
        /// </summary>
        public ContactsViewModel(ObjectCollection<ContactGroup, Contact> contacts)
        {
            Model = contacts;
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            LoadModel();
        }

        public sealed override void LoadModel()
        {
            // Model is the contact collection of a ContactGroup, whatever the variable name
            // suggests. If it is not one, nothing is loaded and only a log line is written.
            var emailGroup = Model as ObjectCollection<ContactGroup, Contact>;
            if (emailGroup == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            if (emailGroup.Count > 0)
            {
                foreach (var item in emailGroup)
                {
                    // Each contact gets its own row view model with this collection as parent, so
                    // the row's CheckNameValid can see its sibling rows.
                    var newItemVM = new ContactViewModel(this, item);
                    newItemVM.NameChanged += ContacViewModel_NameChanged;
                    AddChild(newItemVM);
                }
            }
        }
        public override void SaveModel()
        {
            var emailGroup = Model as ObjectCollection<ContactGroup, Contact>;
            if (emailGroup == null)
            {
                Logger.Info("Model is Null");
                return;
            }

            // The collection is cleared first and rebuilt from the rows in their current order, so
            // removed rows drop out of the model and new rows enter it. Each row's own SaveModel
            // runs before its Contact is added back.
            emailGroup.Clear();

            if (ChildViewModels?.Count > 0)
            {
                foreach (var vm in ChildViewModels)
                {
                    vm.SaveModel();
                    var userManageConfig = vm.Model as Contact;
                    if (userManageConfig!=null)
                    emailGroup.Add(userManageConfig);
                }
            }
        }

        /// <summary>
        /// Subscribed to the NameChanged event of each loaded row; it does nothing.
        /// </summary>
        private void ContacViewModel_NameChanged(object sender, NameChangedEventArgs e)
        {
        }

        /// <summary>
        /// Returns false only when CreateContact yields null; exceptions propagate to the caller.
        /// </summary>
        public override bool Add()
        {
            try
            {
                var vm = CreateContact();
                if (vm == null)
                {
                    ZALVIRIO.SCADA.Common.Log.Logger.Info("新增联系人时,新增的变量为null，不向下执行添加");
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private ContactViewModel CreateContact()
        {
            ContactViewModel result;
            try
            {
                // Builds the new name from a header and a number. The header is the text part of
                // the selected row's name as split by SplitName, or "Contact" when nothing is
                // selected. GetNewName receives one more than GetMaxNum returns for that header;
                // for example, 4 when it returns 3.
                string header = string.Empty;
                if (SelectedRow != null)
                {
                    var emailConfigCopy = SelectedRow as ContactViewModel;
                    SplitName(emailConfigCopy.Name, out string hc, out long t);
                    header = hc;
                }
                else
                {
                    header = "Contact"; //默认title
                }
                var newName = GetNewName(header, GetMaxNum(header) + 1);
                var model = new Contact()
                {
                    Name = newName
                };
                // With a row selected, the new contact copies that row's start time, stop time and
                // description. Phone, email and mark are not copied, so those start from whatever
                // a new Contact holds.
                if (SelectedRow != null)
                {
                    var emailConfigCopy = SelectedRow as ContactViewModel;
                    
                    model.Start = emailConfigCopy.StartTime;
                    model.Stop = emailConfigCopy.StopTime;
                    model.Description = emailConfigCopy.Description;
                }
                // The row is added to the view immediately; its Contact reaches the group's
                // collection only when SaveModel runs.
                result = new ContactViewModel(this, model);
                result.NameChanged += ViewModel_NameChanged;

                AddChild(result);
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Subscribed to NameChanged on rows created by CreateContact; it does nothing.
        /// </summary>
        private void ViewModel_NameChanged(object sender, NameChangedEventArgs e)
        {
        }

        /// <summary>
        /// A null argument returns false. An argument that is not a ContactViewModel is ignored but
        /// still reports true.
        /// </summary>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                if (selectedBaseViewModel == null)
                {
                    return false;
                }
                var removeItem = selectedBaseViewModel as ContactViewModel;
                if (removeItem != null)
                {
                    // Detaches the handler that CreateContact attached, before the row is removed.
                    removeItem.NameChanged -= ViewModel_NameChanged;
                    RemoveChild(removeItem, true);
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Exports only when there is at least one row and a non-empty file name; otherwise it
        /// returns false with an empty error. Import uses the same column list.
        /// </summary>
        public override bool Export(string fileName,out string error)
        {
            try
            {
                error = string.Empty;
                if (ChildViewModels.Count != 0&&!string.IsNullOrEmpty(fileName))
                {
                    var columnInfos = GetColumnInfos();
                    return ImportAndExportHelper.Export(fileName, ChildViewModels, columnInfos,out error);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return false;
        }

        /// <summary>
        /// 获得导入和导出的列信息
        /// </summary>
        private List<ColumnInfo> GetColumnInfos()
        {
            // Seven columns, in this order, map row properties to sheet headers. Name carries a
            // NameRule. Both time columns are DateTime values that must not be empty and pass
            // through DateTimeToHour.
            var columnInfos = new List<ColumnInfo>();
            try
            {
                columnInfos.Add(new ColumnInfo("Name", "联系人", typeof(string))
                {
                    Rule = new NameRule()
                });
                columnInfos.Add(new ColumnInfo("Phone", "电话号码",typeof(string)));
                columnInfos.Add(new ColumnInfo("Email", "邮箱", typeof(string)));
                columnInfos.Add(new ColumnInfo("StartTime", "发送时间段(开始)", typeof(DateTime))
                {
                    Rule = new NotNullRule(),
                    Converter = new DateTimeToHour()
                });
                columnInfos.Add(new ColumnInfo("StopTime", "发送时间段(结束)", typeof(DateTime))
                {
                    Rule = new NotNullRule(),
                    Converter = new DateTimeToHour()
                });
                columnInfos.Add(new ColumnInfo("Mark", "标签", typeof(string)));
                columnInfos.Add(new ColumnInfo("Description", "描述", typeof(string)));
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            if (columnInfos?.Count > 0)
            {
                // The first column receives the arguments (this collection, null), which match the
                // ContactViewModel(ContactsViewModel, Contact) constructor. Given a null contact,
                // that constructor creates a new Contact with this collection as parent.
                columnInfos[0].ModelConstructParameters = new object[] {this, null};
            }
            return columnInfos;
        }

        /// <summary>
        /// Always returns true. Problems are reported only through the error text filled by
        /// ImportAndExportHelper, and a missing file leaves error empty.
        /// </summary>
        public override bool Import(string fileName,out string error)
        {
            var result = true;
            error = "";
            if (File.Exists(fileName))
            {
                var listContactVM = ImportAndExportHelper.Import<ContactViewModel>(fileName, GetColumnInfos(),out error);
                if (listContactVM != null && listContactVM.Count != 0)
                {
                    // The name sequence is a deferred query over ChildViewModels, re-evaluated on
                    // each Contains call. It therefore includes rows added earlier in this loop,
                    // so when one file holds two rows with the same name, the second triggers the
                    // overwrite question.
                    var childViewModelNames = ChildViewModels.Select(m => m.Name);
                    foreach (var item in listContactVM)
                    {
                        // Rows with an empty name are skipped without notice.
                        if (!string.IsNullOrEmpty(item.Name))
                        {
                            if (!childViewModelNames.Contains(item.Name))
                            {
                                AddChild(item);
                            }
                            else
                            {
                                // On a name clash the user is asked. Yes replaces the first
                                // existing row with that name by the imported one; no keeps the
                                // existing row and drops the imported one.
                                if (ScadaWorkbenchManager.AskQuestion("检测到导入的模板名称:" + item.Name + "与现有模板库冲突,是否覆盖？"))
                                {
                                    var datarow = ChildViewModels.Where((m) => m.Name == item.Name).FirstOrDefault();
                                    RemoveChild(datarow, true);
                                    AddChild(item);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// 联系人的ViewModel
    /// </summary>
    public class ContactViewModel : BaseCustomDataGridRow
    {
        /// <summary>
        /// 基础名称
        /// </summary>
        public string BaseName { get; set; }
        protected override bool IsModelMap { get; set; } = true;
        /// <summary>
        /// Description and Mark start as empty strings rather than null.
        /// </summary>
        private string _description = "";
        private string _mark = "";
        /// <summary>
        /// A null contact is replaced with a new Contact, so Model is set after this constructor.
        /// Parent is assigned before LoadModel, so it is in place while the loaded values go
        /// through the setters.
        /// </summary>
        public ContactViewModel(ContactsViewModel parent,Contact contact)
        {
            if (contact == null)
            {
                contact = new Contact();
            }
            Parent = parent;
            Model = contact;
            LoadModel();
        }
        /// <summary>
        /// 默认构造
        /// </summary>
        public ContactViewModel()
        {
        }
        /// <summary>
        /// Phones and Emails wrap the contact's full phone and email lists; the Phone and Email
        /// columns show only the first entry of each. Both stay null until LoadModel builds them.
        /// </summary>
        public PhoneItemsViewModel Phones { get; set; }
        public EmailItemsViewModel Emails { get; set; }
        [CustomDatagridCol(ColumnType.Text, "名称", "Name")]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        [CustomDatagridCol(ColumnType.Text, "电话号码", "Phone", MinWidth = 200d)]
        public string Phone
        {
            get
            {
                // Reads the first phone entry; once LoadModel has run, the model holds at least
                // one phone, so index 0 exists.
                return ((Phones.ChildViewModels[0] as PhoneItemViewModel).PhoneNum);
            }
            set
            {
                // The edit goes to the first phone item view model rather than to a field of this
                // row, so it reaches the Contact through Phones.SaveModel in SaveModel.
                var phoneVM = (Phones.ChildViewModels[0] as PhoneItemViewModel);
                if (value != phoneVM.PhoneNum)
                {
                    phoneVM.PhoneNum = value;
                    OnPropertyChanged("Phone");
                    IsModify = true;
                }
            }
        }
        [CustomDatagridCol(ColumnType.Text, "邮箱", "Email", MinWidth = 200d)]
        public string Email
        {
            get
            {
                // Same arrangement as Phone, using the Address of the first email item.
                return ((Emails.ChildViewModels[0] as EmailItemViewModel).Address);
            }
            set
            {
                var emailVM = (Emails.ChildViewModels[0] as EmailItemViewModel);
                if (emailVM.Address != value)
                {
                    emailVM.Address = value;
                    OnPropertyChanged("Email");
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// StartTime and StopTime are full DateTime values. The grid column shows them as "HH:mm",
        /// and the import/export columns convert them with DateTimeToHour.
        /// </summary>
        private DateTime _startTime;

        [CustomDatagridCol(ColumnType.Time, "上班时间", "StartTime", DataTimeFormate = "HH:mm", MinWidth = 200d)]
        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                if (value != _startTime)
                {
                    _startTime = value;
                    OnPropertyChanged("StartTime");
                    IsModify = true;
                }
            }
        }
        private DateTime _stopTime;

        [CustomDatagridCol(ColumnType.Time, "下班时间", "StopTime", DataTimeFormate = "HH:mm", MinWidth = 200d)]
        public DateTime StopTime
        {   get
            {
                return _stopTime;
            }
            set
            {
                if (value != _stopTime)
                {
                    _stopTime = value;
                    OnPropertyChanged("StopTime");
                    IsModify = true;
                }
            }
        }
        [CustomDatagridCol(ColumnType.Text, "标签", "Mark", MinWidth = 100d)]
        public string Mark
        {
            get
            {
                return _mark;
            }
            set
            {
                if (value != _mark)
                {
                    _mark= value;
                    OnPropertyChanged("Mark");
                    IsModify = true;
                }
            }
        }
        [CustomDatagridCol(ColumnType.Text, "描述", "Description", MinWidth = 100d)]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                    IsModify = true;
                }
            }
        }
        /// <summary>
        /// 加载模型数据
        /// </summary>
        public sealed override void LoadModel()
        {
            // If Model is not a Contact, nothing is loaded and IsModify is left as it was.
            var model = Model as Contact;
            if (model == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                // These assignments go through the setters, which set IsModify; the final reset
                // makes a freshly loaded row count as unmodified.
                StartTime = model.Start;
                StopTime = model.Stop;
                Mark = model.Mark;
                Name = model.Name;
                Description = model.Description;
                // An empty phone or email list gets one placeholder entry, "Phone1" or "Email1",
                // added to the Contact itself. This is what lets the Phone and Email columns index
                // element 0.
                if (model.Phones.Count <= 0)
                {
                    model.Phones.Add(new Phone()
                    {
                        Name = "Phone1"
                    });
                }
                if (model.Emails.Count <= 0)
                {
                    model.Emails.Add(new Email()
                    {
                        Name = "Email1"
                    });
                }
                // The item view models are created after the placeholders are added, so they wrap
                // non-empty lists. If anything above throws, the exception is logged and Phones or
                // Emails may remain unset.
                Phones = new PhoneItemsViewModel(model.Phones) { Parent = this };
                Emails = new EmailItemsViewModel(model.Emails) { Parent = this };
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            IsModify = false;
        }
        /// <summary>
        /// 保存模型数据
        /// </summary>
        public override void SaveModel()
        {
            // Writes values back onto the same Contact. The item collections are saved first, and
            // their Phones and Emails collections are then assigned to the contact.
            var model = Model as Contact;
            if (model == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                model.Name = Name;
                model.Description = Description;
                model.Mark = Mark;
                Phones.SaveModel();
                Emails.SaveModel();
                model.Phones = Phones.Phones;
                model.Emails = Emails.Emails;
                model.Start = StartTime;
                model.Stop = StopTime;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
        /// <summary>
        /// 重名验证
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        protected override bool CheckNameValid(string name)
        {
            // A name passes only if the base check accepts it and no row in the parent collection
            // already has exactly that name. The comparison is case-sensitive and covers every
            // child, so a row already in the collection also matches its own current name. Without
            // a ContactsViewModel parent, only the base check applies.
            if (!base.CheckNameValid(name))
            {
                return false;
            }
            var vm = Parent as ContactsViewModel;
            if (vm == null)
            {
                return true;
            }
            foreach (var childVm in vm.ChildViewModels)
            {
                if (childVm.Name == name)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
