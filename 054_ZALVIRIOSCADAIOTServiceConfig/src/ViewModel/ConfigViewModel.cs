/*
 * Provides the WPF view models for an IoT service configuration editor. EntityViewModel mirrors
 * one EntityEto and its properties, and can apply one dispatch setting to every property after a
 * dialog and a confirmation. IotPropertyViewModel reads three JSON .scfg files under the project's
 * Modules folder. From them it builds a flat list of property upload rows and a shared tree of
 * device groups and tag groups, and selecting a tree node filters the rows by tag-name prefix.
 * IOTServiceConfigViewModel copies a TargetServerConfig into editable fields on LoadModel and
 * writes them back on SaveModel, with IsModify tracking edits in between.
 */
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.IOTService;
using ZALVIRIO.SCADA.IOTServiceConfig.Model;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Dispatch.View;
using ZALVIRIO.SCADA.UICore.Dispatch.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace ZALVIRIO.SCADA.IOTServiceConfig.ViewModel
{
    /// <summary>
    /// Wraps one EntityEto for editing. Values are copied into backing fields at construction, and
    /// the child PropertiesViewModel is rebuilt from the entity's Properties on each LoadModel.
    /// </summary>
    public class EntityViewModel : BaseViewModel
    {
        /// <summary>
        /// The source entity. LoadModel reads its fields, and OpenDispatchBrowser walks its
        /// Properties collection.
        /// </summary>
        private EntityEto _entity;
        /// <summary>
        /// Assigned in LoadModel to the entity's own DispatcherConfig object, then handed to the
        /// dispatch dialog.
        /// </summary>
        public DispatcherSetting Setting { get; set; }

        public EntityViewModel(EntityEto entity)
        {
            _entity = entity;
            // Name is set before LoadModel runs; LoadModel itself never reads or writes it.
            this.Name = entity.Name;
            LoadModel();
        }

        /// <summary>
        /// Shows the dispatch dialog modally. Changes are made only when the dialog returns true
        /// and the user then answers Yes to the warning. The method returns null whatever the
        /// outcome.
        /// </summary>
        public object OpenDispatchBrowser(object[] paremeters)
        {
            // The dialog's view model is given this entity's Setting object rather than a separate
            // one.
            var view = new DispatchView(new DispatchViewModel(Setting), true) { Title = "模型推送方式" };
            bool? dialogResult = view.ShowDialog();
            if (dialogResult == true)
            {
                // The warning says the push mode will overwrite all properties. Answering No
                // leaves the entity and its properties unchanged.
                if (MessageBox.Show("模型推送方式修改后会覆盖到所有属性,是否继续?", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Marks the entity as changed here because the loops below alter property
                    // configs without going through any setter that would set IsModify.
                    this.IsModify = true;
                    foreach (ZALVIRIO.SCADA.IOTService.Property item in _entity.Properties)
                    {
                        // Setting.Clone is called once per property, with that property's
                        // DispatcherConfig as the argument.
                        Setting.Clone(item.DispatcherConfig);
                    }
                    // Each child view model reloads afterwards so that what it shows reflects the
                    // configs just rewritten.
                    foreach (PropertyViewModel item in Properties.ChildViewModels)
                    {
                        item.LoadModel();
                    }
                }

            }
            return null;
        }

        private string _Id;
        /// <summary>
        /// A real change marks the entity modified and raises PropertyChanged. Assigning the same
        /// value does nothing.
        /// </summary>
        public string Id
        {
            get { return _Id; }
            set
            {
                if (value != _Id)
                {
                    _Id = value;
                    this.IsModify = true;
                    this.OnPropertyChanged("Id");
                }
            }
        }

        private string _FriendlyName;
        public string FriendlyName
        {
            get { return _FriendlyName; }
            set
            {
                if (value != _FriendlyName)
                {
                    _FriendlyName = value;
                    this.OnPropertyChanged("FriendlyName");
                }
            }
        }

        private string _Desc;
        public string Desc
        {
            get { return _Desc; }
            set
            {
                if (value != _Desc)
                {
                    _Desc = value;
                    this.OnPropertyChanged("Desc");
                }
            }
        }

        private PropertiesViewModel _Propertys;
        public PropertiesViewModel Properties
        {
            get { return _Propertys; }
            set
            {
                if (value != _Propertys)
                {
                    _Propertys = value;
                    this.OnPropertyChanged("Properties");
                }
            }
        }
        /// <summary>
        /// Writes the backing fields directly rather than the properties, so loading raises no
        /// PropertyChanged and sets no IsModify.
        /// </summary>
        public override void LoadModel()
        {
            _Id = _entity.Id;
            _FriendlyName = _entity.FriendlyName;
            _Desc = _entity.Desc;
            Setting = _entity.DispatcherConfig;
            // A new PropertiesViewModel is built on every load, which replaces any earlier child
            // view models; this view model and the entity's Properties are passed in.
            _Propertys = new PropertiesViewModel(this, _entity.Properties);
        }

        public override void SaveModel()
        {
        }
    }


    /// <summary>
    /// Read-only browser of the IoT upload settings. Rows come from IOTService.scfg, and the tree
    /// comes from IOLink.scfg and TagInfo.scfg; a node click narrows the rows through
    /// SelectedEntity.
    /// </summary>
    public class IotPropertyViewModel : BaseViewModel
    {
        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {
        }

        #region 属性
        private IOTServiceManageViewModel _manager;

        /// <summary>
        /// Order matters here. IotPropertyInit fills the rows, IOTreeInit assigns a new IoTree, and
        /// TagTreeInit then appends to that tree, creating one only if IOTreeInit returned early.
        /// Running TagTreeInit first would lose its root when IOTreeInit replaces the tree.
        /// </summary>
        public IotPropertyViewModel(IOTServiceManageViewModel manager)
        {
            _manager = manager;
            IotPropertyInit();
            IOTreeInit();
            TagTreeInit();
        }

        /// <summary>
        /// Every row loaded from IOTService.scfg. It is never bound directly; SelectedEntity copies
        /// filtered subsets of it into IOTDetail.
        /// </summary>
        List<IotPropertyModel> iotAllDetail = new List<IotPropertyModel>();

        /// <summary>
        /// The rows currently shown. It is replaced with a new list rather than edited in place, so
        /// bindings learn of the change through the IOTDetail setter.
        /// </summary>
        List<IotPropertyModel> iotDetail = new List<IotPropertyModel>();
        public List<IotPropertyModel> IOTDetail
        {
            get { return iotDetail; }
            set
            {
                if (value != iotDetail)
                {
                    iotDetail = value;
                    OnPropertyChanged("IOTDetail");
                }
            }
        }
        /// <summary>
        /// Distinct tag-name prefixes of all loaded rows, each cut at the last dot. For example,
        /// "Line1.Pump.Speed" contributes "Line1.Pump".
        /// </summary>
        List<string> mellariaEntityList = new List<string>();
        public List<string> MellariaEntityList
        {
            get { return mellariaEntityList; }
            set
            {
                if (value != mellariaEntityList)
                {
                    mellariaEntityList = value;
                    OnPropertyChanged("MellariaEntityList");
                }
            }
        }


        /// <summary>
        /// 选中的实体
        /// </summary>
        string selectedEntity = string.Empty;

        /// <summary>
        /// 选中的实体
        /// </summary>
        public string SelectedEntity
        {
            get { return selectedEntity; }
            set
            {
                if (value != selectedEntity)
                {
                    selectedEntity = value;
                    OnPropertyChanged("SelectedEntity");

                    // Clearing the selection shows an empty list. Otherwise, only rows whose
                    // TagName starts with the selected text are shown; for example, "Line1.Pump"
                    // keeps "Line1.Pump.Speed".
                    if (string.IsNullOrEmpty(selectedEntity))
                    {
                        IOTDetail = new List<IotPropertyModel>();
                    }
                    else
                    {
                        var temp = iotAllDetail
                            ?.Where(t => t.TagName.StartsWith(selectedEntity))
                            ?.ToList();

                        IOTDetail = temp;
                    }

                   

                }
            }
        }

        #endregion


        #region IoT树
        /// <summary>
        /// Holds the IO group tree and the tag group tree as separate root nodes of one
        /// TreeViewModel.
        /// </summary>
        TreeViewModel ioTree;
        public TreeViewModel IoTree
        {
            get { return ioTree; }
            set
            {
                if (value != ioTree)
                {
                    ioTree = value;
                    OnPropertyChanged("IoTree");
                }
            }
        }

        /// <summary>
        /// Reads the PropertyUpdataModel array and flattens each entity's Properties into one row
        /// per property. Any exception from reading, parsing or a missing key is caught and shown.
        /// Rows added before the failure are kept, and MellariaEntityList is then not reassigned.
        /// </summary>
        void IotPropertyInit()
        {
            try
            {
                // The file path is ProjectBasePath\Modules\IOTService.scfg. When the file is
                // missing, the user is told and both lists stay empty.
                string filepath = Path.Combine(_manager.ProjectBasePath, "Modules", "IOTService.scfg");
                if (!File.Exists(filepath))
                {
                    MessageBox.Show("IOT配置文件不存在");
                    return;
                }
                string text = File.ReadAllText(filepath);
                Newtonsoft.Json.Linq.JObject treeObject = Newtonsoft.Json.Linq.JObject.Parse(text);
                // Each element of the array is one entity carrying Id, Name and a Properties
                // array.
                var array = Newtonsoft.Json.Linq.JArray.FromObject(treeObject["PropertyUpdataModel"]);
                foreach (var item in array)
                {
                    // The entity whose Id string equals the MqttID held by the service config view
                    // model is left out of the rows.
                    if (!item["Id"].ToString().Equals(_manager.ServiceConfigViewModel.MqttID))
                    {
                        var model = Newtonsoft.Json.Linq.JArray.FromObject(item["Properties"]);
                        foreach (var item2 in model)
                        {
                            IotPropertyModel temp = new IotPropertyModel();

                            // Entity Id and Name are repeated on every row of that entity, so each
                            // row stands alone in the flat list.
                            temp.IOTEntityID = item["Id"].ToString();
                            temp.IOTEntityName = item["Name"].ToString();

                            temp.IOTEntityPropertyId = item2["Id"].ToString();
                            temp.IOTEntityPropertyName = item2["Name"].ToString();

                            // LinkTag becomes TagName, which is the key for both prefix filtering
                            // and the MellariaEntityList prefixes.
                            temp.TagName = item2["LinkTag"].ToString();
                            // The ReportMode object is turned into display text by GetUploadSet.
                            temp.UploadSet = GetUploadSet(item2["ReportMode"]);
                            iotAllDetail.Add(temp);
                        }
                    }
                }

                //模型属性树
                MellariaEntityList = iotAllDetail
                    ?.Select(t => t.TagName.Substring(0, t.TagName.LastIndexOf(".")))
                    ?.Distinct()
                    ?.ToList();

            }
            catch (Exception ex)
            {
                // Only the exception message is shown. The constructor still goes on to build the
                // trees.
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Builds a display string from a ReportMode token according to its Type. ValueChanged
        /// shows Deadband, Timer shows Interval in ms, and All shows both. For example, Type
        /// "Timer" with Interval 500 yields text ending in "500ms".
        /// </summary>
        public string GetUploadSet(Newtonsoft.Json.Linq.JToken obj)
        {
            string uploadSet = string.Empty;
            // A Type other than the three cases falls through the switch, and the method returns
            // an empty string.
            switch (obj["Type"].ToString())
            {
                case "ValueChanged":
                    uploadSet = "值变化上报，死区" + obj["Deadband"].ToString();
                    break;
                case "Timer":
                    uploadSet = "定时上报，时间间隔" + obj["Interval"].ToString() + "ms";
                    break;
                case "All":
                    uploadSet = "混合上报，死区" + obj["Deadband"].ToString() + "，时间间隔" + obj["Interval"].ToString() + "ms";
                    break;
            }

            return uploadSet;
        }

        /// <summary>
        /// 点击树节点
        /// </summary>
        public Action<TreeNode> TreeNodeSelectedChanged;

        /// <summary>
        /// IO树的
        /// </summary>
        public void IOTreeInit()
        {
            // Reads IOLink.scfg. Unlike IotPropertyInit, this method has no try/catch, so a parse
            // error or missing key propagates out of the constructor.
            string filepath = Path.Combine(_manager.ProjectBasePath, "Modules", "IOLink.scfg");
            if (!File.Exists(filepath))
            {
                MessageBox.Show("IOLink配置文件不存在");
                return;
            }

            string text = File.ReadAllText(filepath);
            Newtonsoft.Json.Linq.JObject treeObject = Newtonsoft.Json.Linq.JObject.Parse(text);

            // Group names are full dotted paths. Ordering by segment count puts every parent
            // before its children, so each node can find its parent already in the tree; OrderBy
            // is stable, so names of equal depth keep their file order.
            var treeArr = Newtonsoft.Json.Linq.JArray.FromObject(treeObject["DeviceGroupNames"])
                ?.Select(t => t["Name"]?.ToString())
                ?.OrderBy(t => t.Split(new char[] { '.' })?.Length);

            var devices = Newtonsoft.Json.Linq.JArray.FromObject(treeObject["Devices"]);

            TreeNode rootNode = null;

            // The first name after sorting, one of the shallowest, becomes the single root, and
            // every later group must descend from it.
            foreach (var item in treeArr)
            {
                if (rootNode == null)
                {
                    rootNode = new TreeNode() { Header = item, Children = new ObservableCollection<TreeNode>() };

                    AddTreeNodeDevices(rootNode, devices);
                }
                else
                {
                    TreeNode tempNode = new TreeNode() { Header = item, Children = new ObservableCollection<TreeNode>() };

                    // The parent is looked up by the text before the last dot. A group whose
                    // parent is not found, such as a second top-level name with no dot, is skipped
                    // along with its devices.
                    var parentNode = GetTreeNodeParent(rootNode, tempNode);

                    if (parentNode != null)
                    {
                        // Devices are attached before the node is linked in, so they become its
                        // first children.
                        AddTreeNodeDevices(tempNode, devices);

                        parentNode.Children.Add(tempNode);
                    }
                }
            }

            IoTree = new TreeViewModel();
            // The IO tree root is added first, ahead of the tag root that TagTreeInit adds.
            IoTree.RootNodes.Add(rootNode);

            TreeNodeSelectedChanged = new Action<TreeNode>((t) =>
            {
                // Group nodes get no FullName here, so their Header, which is already the full
                // dotted group path, becomes the selection. Device and tag nodes use their
                // FullName.
                SelectedEntity = string.IsNullOrEmpty(t.FullName) ? t.Header : t.FullName;
            });
        }

        /// <summary>
        /// Reads TagInfo.scfg and adds the tag group tree as another root of IoTree. Like
        /// IOTreeInit, it catches no exceptions.
        /// </summary>
        public void TagTreeInit()
        {
            TreeNode rootNode = null;

            string filepath = Path.Combine(_manager.ProjectBasePath, "Modules", "TagInfo.scfg");
            if (!File.Exists(filepath))
            {
                MessageBox.Show("TagInfo配置文件不存在");
                return;
            }
            string text = File.ReadAllText(filepath);
            Newtonsoft.Json.Linq.JObject treeObject = Newtonsoft.Json.Linq.JObject.Parse(text);

            // The root's FullName is its own Name, so every FullName built below by CreateTagTree
            // starts with it.
            rootNode = new TreeNode()
            {
                Header = treeObject["Name"].ToString(),
                FullName = treeObject["Name"].ToString()
            };

            var model = Newtonsoft.Json.Linq.JArray.FromObject(treeObject["TagGroups"]);

            CreateTagTree(rootNode, model);

            // IoTree is still null at this point when IOLink.scfg was missing, so a tree is
            // created to hold the tag root.
            if (IoTree == null)
            {
                IoTree = new TreeViewModel();
            }
            IoTree.RootNodes.Add(rootNode);
        }

        /// <summary>
        /// Builds the tree depth-first. Each entry of a TagGroups array gets FullName = parent
        /// FullName + "." + Name, and the method then recurses into that entry's own TagGroups. For
        /// example, root "Tags" with group "Line1" holding "Pump" yields "Tags.Line1" and
        /// "Tags.Line1.Pump".
        /// </summary>
        public void CreateTagTree(TreeNode tagTreeNode, Newtonsoft.Json.Linq.JArray children)
        {
            if (children.Count > 0)
            {
                // Children is assigned only when the array is non-empty, so this method leaves
                // leaf groups without a new collection.
                tagTreeNode.Children = new ObservableCollection<TreeNode>();
                foreach (var item in children)
                {
                    TreeNode node = new TreeNode()
                    {
                        Header = item["Name"].ToString(),
                        FullName = tagTreeNode.FullName + "." + item["Name"].ToString()
                    };
                    tagTreeNode.Children.Add
                        (node);

                    // Every group entry must carry a TagGroups key, even if it is an empty array,
                    // for the recursion to read.
                    CreateTagTree(node, Newtonsoft.Json.Linq.JArray.FromObject(item["TagGroups"]));
                }
            }
        }


        /// <summary>
        /// Cuts the child's Header at its last dot to get the parent path ("A.B.C" gives "A.B"),
        /// then searches depth-first for a node whose Header equals it and returns the first match.
        /// A Header with no dot returns null at once.
        /// </summary>
        public TreeNode GetTreeNodeParent(TreeNode rootNode, TreeNode child)
        {
            int dotIndex = child.Header.LastIndexOf(".");
            if (dotIndex < 0)
            {
                return null;
            }
            string parent = child.Header.Substring(0, dotIndex);
            if (rootNode.Header == parent)
            {
                return rootNode;
            }
            TreeNode parentNode = null;
            // The null-conditional makes the comparison false when Children is null, so such a
            // node ends that branch of the search.
            if (rootNode.Children?.Count > 0)
            {
                foreach (TreeNode item in rootNode.Children)
                {
                    parentNode = GetTreeNodeParent(item, child);

                    if (parentNode != null)
                    {
                        break;
                    }
                }
            }

            return parentNode;
        }

        /// <summary>
        /// Adds one leaf, with SvgType "Dev", for each device whose DeviceGroupName exactly equals
        /// the node's Header. The node's Children must already exist; both calls in IOTreeInit
        /// create it just before.
        /// </summary>
        public void AddTreeNodeDevices(TreeNode treeNode, Newtonsoft.Json.Linq.JArray devices)
        {
            foreach (var item in devices)
            {
                if (treeNode.Header == item["DeviceGroupName"].ToString())
                {
                    treeNode.Children
                        .Add(new TreeNode()
                        {
                            Header = item["Name"]?.ToString(),
                            FullName = treeNode?.Header + "." + item["Name"]?.ToString(),
                            SvgType = "Dev"
                        });
                }
            }
        }

        #endregion
    }


    /// <summary>
    /// Edits a TargetServerConfig through a snapshot. Setters change only this object's fields, so
    /// nothing reaches the config until SaveModel runs.
    /// </summary>
    public class IOTServiceConfigViewModel : BaseViewModel
    {
        /// <summary>
        /// The config object supplied by the caller. Only LoadModel and SaveModel read or write it.
        /// </summary>
        private TargetServerConfig _setting;

        private bool _Enable;
        private string _IOTServerAddress;
        private string _UserName;
        private string _Password;
        private string _sn;

        private string _Reporter;
        private int _CycleTime;

        private string _MqttServer;
        private int _MqttPort;
        private string _MqttAccount;
        private string _MqttPassword;
        private string _MqttID;

        private string _IotAccount;
        private string _IotPwd;
        private int _ValidDays;
        private Int64 _CacheSize;
        private int _MaxCacheDiskRate;

        public IOTServiceConfigViewModel(TargetServerConfig settings)
        {
            _setting = settings;
            LoadModel();
        }

        [DisplayName("是否启用")]
        public bool Enable
        {
            get { return _Enable; }
            set
            {
                if (value != _Enable)
                {
                    this.IsModify = true;
                    _Enable = value;
                    this.OnPropertyChanged("Enable");
                }
            }
        }

        [DisplayName("服务器地址")]
        public string IOTServerAddress
        {
            get { return _IOTServerAddress; }
            set
            {
                if (value != _IOTServerAddress)
                {
                    this.IsModify = true;
                    _IOTServerAddress = value;
                    this.OnPropertyChanged("IOTServerAddress");
                }
            }
        }

        [DisplayName("用户名")]
        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (value != _UserName)
                {
                    this.IsModify = true;
                    _UserName = value;
                    this.OnPropertyChanged("UserName");
                }
            }
        }

        [DisplayName("密码")]
        public string Password
        {
            get { return _Password; }
            set
            {
                if (value != _Password)
                {
                    this.IsModify = true;
                    _Password = value;
                    this.OnPropertyChanged("Password");
                }
            }
        }
        [DisplayName("网关SN")]
        public string SN
        {
            get { return _sn; }
            set
            {
                if (value != _sn)
                {
                    this.IsModify = true;
                    _sn = value;
                    this.OnPropertyChanged("SN");
                }
            }
        }

        [DisplayName("报告者")]
        public string Reporter
        {
            get { return _Reporter; }
            set
            {
                if (value != _Reporter)
                {
                    this.IsModify = true;
                    _Reporter = value;
                    this.OnPropertyChanged("Reporter");
                }
            }
        }

        [DisplayName("推送间隔")]
        public int CycleTime
        {
            get { return _CycleTime; }
            set
            {
                if (value != _CycleTime)
                {
                    this.IsModify = true;
                    _CycleTime = value;
                    this.OnPropertyChanged("CycleTime");
                }
            }
        }

        [DisplayName("IOT服务器")]
        public string MqttServer
        {
            get { return _MqttServer; }
            set
            {
                if (value != _MqttServer)
                {
                    _MqttServer = value;
                    this.OnPropertyChanged("MqttServer");
                }
            }
        }

        [DisplayName("IOT端口")]
        public int MqttPort
        {
            get { return _MqttPort; }
            set
            {
                if (value != _MqttPort)
                {
                    _MqttPort = value;
                    this.OnPropertyChanged("MqttPort");
                }
            }
        }

        [DisplayName("Mqtt账号")]
        public string MqttAccount
        {
            get { return _MqttAccount; }
            set
            {
                if (value != _MqttAccount)
                {
                    _MqttAccount = value;
                    this.OnPropertyChanged("MqttAccount");
                }
            }
        }

        [DisplayName("mqtt密码")]
        public string MqttPassword
        {
            get { return _MqttPassword; }
            set
            {
                if (value != _MqttPassword)
                {
                    _MqttPassword = value;
                    this.OnPropertyChanged("MqttPassword");
                }
            }
        }

        [DisplayName("客户端ID")]
        public string MqttID
        {
            get { return _MqttID; }
            set
            {
                if (value != _MqttID)
                {
                    _MqttID = value;
                    this.OnPropertyChanged("MqttID");
                }
            }
        }

        [DisplayName("IOT账号")]
        public string IotAccount
        {
            get { return _IotAccount; }
            set
            {
                if (value != _IotAccount)
                {
                    this.IsModify = true;
                    _IotAccount = value;
                    this.OnPropertyChanged("IotAccount");
                }
            }
        }

        [DisplayName("IOT密码")]
        public string IotPwd
        {
            get { return _IotPwd; }
            set
            {
                if (value != _IotPwd)
                {
                    this.IsModify = true;
                    _IotPwd = value;
                    this.OnPropertyChanged("IotPwd");
                }
            }
        }

        #region 缓存
        [DisplayName("缓存时长(天)")]
        public int ValidDays
        {
            get { return _ValidDays; }
            set
            {
                if (value != _ValidDays)
                {
                    // The equality check runs before clamping. For example, setting -5 when the
                    // value is already 0 still sets IsModify and raises PropertyChanged, although
                    // the stored value stays 0.
                    if (value < 0)
                    {
                        value = 0;
                    }

                    this.IsModify = true;
                    _ValidDays = value;
                    this.OnPropertyChanged("ValidDays");
                }
            }
        }

        [DisplayName("缓存大小(G)")]
        public Int64 CacheSize
        {
            get { return _CacheSize; }
            set
            {
                if (value != _CacheSize)
                {
                    // The minimum is 1, so 0 or a negative size is stored as 1.
                    if (value < 1)
                    {
                        value = 1;
                    }

                    this.IsModify = true;
                    _CacheSize = value;
                    this.OnPropertyChanged("CacheSize");
                }
            }
        }

        [DisplayName("缓存占用率(%)")]
        public int MaxCacheDiskRate
        {
            get { return _MaxCacheDiskRate; }
            set
            {
                if (value != _MaxCacheDiskRate)
                {
                    // Clamps the value to the range 0 to 95. For example, 120 is stored as 95 and
                    // -3 as 0.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    else if (value >= 95)
                    {
                        value = 95;
                    }

                    this.IsModify = true;
                    _MaxCacheDiskRate = value;
                    this.OnPropertyChanged("MaxCacheDiskRate");
                }
            }
        }

        #endregion
        /// <summary>
        /// Assigns fields directly, bypassing the setters. Values from the config are therefore
        /// taken as they are, without the cache clamping and without PropertyChanged, and IsModify
        /// is cleared at the end.
        /// </summary>
        public override void LoadModel()
        {
            _Enable = _setting.Enable;
            _IOTServerAddress = _setting.IOTServerAddress;
            _UserName = _setting.UserName;
            _Password = _setting.Password;
            _sn = _setting.GatewaySN;

            _Reporter = _setting.Reporter;
            _CycleTime = _setting.CycleTime;

            _MqttServer = _setting.MqttServer;
            _MqttPort = _setting.MqttPort;
            _MqttAccount = _setting.MqttAccount;
            _MqttPassword = _setting.MqttPassword;
            _MqttID = _setting.MqttID;

            _IotAccount = _setting.IotAccount;
            _IotPwd = _setting.IotPwd;

            //缓存
            _CacheSize = _setting.CacheSize;
            _ValidDays = _setting.ValidDays;
            _MaxCacheDiskRate = _setting.MaxCacheDiskRate;

            this.IsModify = false;
        }

        /// <summary>
        /// Writes every field back to the same TargetServerConfig (SN goes to GatewaySN) and clears
        /// IsModify, so the view model reports no pending edits afterwards.
        /// </summary>
        public override void SaveModel()
        {
            _setting.Enable = _Enable;
            _setting.IOTServerAddress = _IOTServerAddress;
            _setting.UserName = _UserName;
            _setting.Password = _Password;

            _setting.Reporter = _Reporter;
            _setting.CycleTime = _CycleTime;
            _setting.GatewaySN = _sn;

            _setting.MqttServer = _MqttServer;
            _setting.MqttPort = _MqttPort;
            _setting.MqttAccount = _MqttAccount;
            _setting.MqttPassword = _MqttPassword;
            _setting.MqttID = _MqttID;

            _setting.IotAccount = _IotAccount;
            _setting.IotPwd = _IotPwd;

            _setting.CacheSize = _CacheSize;
            _setting.ValidDays = _ValidDays;
            _setting.MaxCacheDiskRate = _MaxCacheDiskRate;

            this.IsModify = false;
        }
    }
}
