/*
 * Edits one TopicItem as a data grid row: LoadModel copies the item into bindable properties, the
 * setters keep read/write mode, deadband text and dispatch text consistent and flag the row as
 * modified, and SaveModel writes the values back. Dispatch settings are edited on a separate
 * DispatcherSetting held in Setting, shown as text through DispatcherUtil, and changed through a
 * dialog or cleared to the Never pattern. Before a tag path is accepted, the whole topic tree
 * above this row's collection is searched so the same tag cannot be linked twice.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Dispatch.View;
using ZALVIRIO.SCADA.UICore.Dispatch.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using ZALVIRIO.SCADA.DataService;
using System.Globalization;
using ZALVIRIO.SCADA.VariableBrowser;
using ZALVIRIO.SCADA.DataServiceConfig.View;
using ZALVIRIO.SCADA.Common.Reference;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class TopicItemViewModel : BaseCustomDataGridRow
    {
        /// <summary>
        /// Model must be set before LoadModel reads it, and the template list is filled first so
        /// TemplateName has its choices when loaded. Only the dispatch chooser has a CanExecute
        /// check.
        /// </summary>
        public TopicItemViewModel(TopicItemsViewModel mqttItems, TopicItem mqttItem)
        {
            Model = mqttItem;
            Parent = mqttItems;
            TopicItemsViewModel = mqttItems;
            this.ChooseLinkTagCommand = new UICommand(ChooseLinkTag, null, null, string.Empty);
            this.DeleteLinkTagCommand = new UICommand(DeleteLinkTag, null, null, string.Empty);
            this.ChooseDispatchConfigCommand = new UICommand(OpenDispatchBrowser, CanBrowser, null, string.Empty);
            this.DeleteDispatchConfigCommand = new UICommand(DeleteDispatch, null, null, string.Empty);
            UpdataDicTemplateName(mqttItems);
            LoadModel();
        }

        /// <summary>
        /// Raised after TagPath takes a new value, including an empty one from DeleteLinkTag; not
        /// raised when the duplicate check rejects a path.
        /// </summary>
        public event EventHandler<EventArgs> AfterSelectTagEventHandler;

        /// <summary>
        /// Working copy of the dispatch settings; null when the loaded item had no
        /// DispatcherConfig.
        /// </summary>
        public DispatcherSetting Setting { get; set; }

        public TopicItemsViewModel TopicItemsViewModel { get; set; }

        private string _tagPath;
        private string _description;
        private string _dispatchConfig;
        private double _deadBand;
        private string _stringDeadBand;
        private string _templateName;
        private string _customTopic;
        private string _rWModeSelectValue;
        private string _rWModeText;
        /// <summary>
        /// Keys and display texts are identical, so RWModeSelectValue and RWModeText map one to
        /// one; the keys must match the ReadWriteMode names compared in the setters.
        /// </summary>
        private Dictionary<string, string> _dicRWMode = new Dictionary<string, string>() { { "ReadOnly", "ReadOnly" }, { "WriteOnly", "WriteOnly" }, { "ReadWrite", "ReadWrite" } };
        private Dictionary<string, string> _dicTemplate=new Dictionary<string, string>();

        /// <summary>
        /// 选择相关变量
        /// </summary>
        public UICommand ChooseLinkTagCommand { get; set; }

        /// <summary>
        /// 删除相关变量
        /// </summary>
        public UICommand DeleteLinkTagCommand { get; set; }

        /// <summary>
        /// 选择发送方式
        /// </summary>
        public UICommand ChooseDispatchConfigCommand { get; set; }

        /// <summary>
        /// 删除发送方式
        /// </summary>
        public UICommand DeleteDispatchConfigCommand { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "名称", "Name", Order = 0)]
        public override string Name
        {
            get => base.Name;
            set
            {
                if (value != base.Name)
                {
                    base.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// 读写模式选择
        /// </summary>
        [CustomDatagridCol(ColumnType.ComboBox, "读写模式", "RWModeSelectValue", ComboBoxItemSource = "DicRWMode", ComboBoxTxtDataSource = "RWModeText", Order = 1)]
        public string RWModeSelectValue
        {
            get => _rWModeSelectValue;
            set
            {
                if (value != _rWModeSelectValue)
                {
                    _rWModeSelectValue = value;
                    // The value must be a key of DicRWMode, or the indexer throws. RWModeText then
                    // looks the key back up and reassigns it, which stops at the equality check
                    // above because the field is already updated.
                    RWModeText = DicRWMode[_rWModeSelectValue];
                    // WriteOnly gives deadband "0" and clears the dispatch text; ReadOnly gives
                    // "N/A" and rebuilds the text from Setting; ReadWrite gives "0" and rebuilds
                    // it. The field is written first, so StringDeadBand already sees the new mode
                    // when it decides whether to force "N/A".
                    if (value == ReadWriteMode.WriteOnly.ToString())
                    {
                        this.StringDeadBand = "0";
                        this.DispatchConfig = string.Empty;
                    }
                    else if (value == ReadWriteMode.ReadOnly.ToString())
                    {
                        this.StringDeadBand = "N/A";
                        DispatchConfig = GetDispatchConfig(Setting);
                    }
                    else
                    {
                        this.StringDeadBand = "0";
                        DispatchConfig = GetDispatchConfig(Setting);
                    }
                    Modify();
                }
            }
        }

        /// <summary>
        /// 相关变量
        /// </summary>
        [Reference("关联变量", false, ConvertType = typeof(TagPathRefConverter)), CustomDatagridCol(ColumnType.ChooseDeleteButton, "关联变量", "TagPath", ChooseButtonCommand = "ChooseLinkTagCommand", DeleteButtonCommand = "DeleteLinkTagCommand", Order = 2, MinWidth = 200)]
        public string TagPath
        {
            get => _tagPath;
            set
            {
                if (_tagPath != value)
                {
                    // Clearing the path skips the duplicate search; a rejected path keeps the old
                    // value and raises no change notification.
                    if (!string.IsNullOrEmpty(value) && IsRelation(value))
                    {
                        ScadaWorkbenchManager.ShowMessage($"已关联变量{value}");
                        return;
                    }
                    _tagPath = value;
                    AfterSelectTagEventHandler?.Invoke(this, null);
                    Modify();
                    OnPropertyChanged("TagPath");
                }
            }
        }

        [CustomDatagridCol(ColumnType.EditableComboBox, "模板", "TemplateName", ComboBoxItemSource = "DicTemplateName", ComboBoxTxtDataSource = "TemplateName", MinWidth = 100)]
        public string TemplateName
        {
            get => _templateName;
            set
            {
                if (_templateName != value)
                {
                    _templateName = value;
                    // Sets the flag directly, with the same effect as Modify.
                    IsModify = true;
                    OnPropertyChanged("TemplateName");
                }
            }
        }

        [CustomDatagridCol(ColumnType.TextBox, "自定义主题", "CustomTopic")]
        public string CustomTopic
        {
            get => _customTopic;
            set
            {
                if (_customTopic != value)
                {
                    _customTopic = value;
                    Modify();
                    OnPropertyChanged("CustomTopic");
                }
            }
        }

        /// <summary>
        /// 死区
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "死区", "StringDeadBand", isNumberCol = true)]
        public string StringDeadBand
        {
            get => _stringDeadBand;
            set
            {
                if (_stringDeadBand != value)
                {
                    // In ReadOnly mode any text is replaced by "N/A"; the equality check runs
                    // before this, so typing "5" over "N/A" still marks the row modified.
                    if (RWModeSelectValue == ReadWriteMode.ReadOnly.ToString())
                    {
                        value = "N/A";
                    }
                    _stringDeadBand = value;
                    // TryParse uses the current culture; text that does not parse, such as "N/A",
                    // leaves DeadBand at its last number. For "0" while DeadBand is 5, DeadBand
                    // becomes 0 and writes "0" back, and that assignment stops at the equality
                    // check.
                    if (double.TryParse(_stringDeadBand, out var aa))
                    {
                        DeadBand = aa;
                    }
                    Modify();
                    OnPropertyChanged("StringDeadBand");
                }
            }
        }

        /// <summary>
        /// 死区
        /// </summary>
        public double DeadBand
        {
            get => _deadBand;
            set
            {
                // !(value >= 0) rejects negatives and also NaN, for which every comparison is
                // false; the number stays unchanged, and when the value came from StringDeadBand
                // the text keeps what was typed.
                if (_deadBand == value || !(value >= 0))
                {
                    return;
                }
                _deadBand = value;
                // Writes the current-culture form back to the text, so it parses the same way;
                // StringDeadBand then assigns the same number back, and
                // the equality check ends there.
                StringDeadBand = value.ToString(CultureInfo.CurrentCulture);
                Modify();
                OnPropertyChanged("DeadBand");
            }
        }

        /// <summary>
        /// 发送方式
        /// </summary>
        [CustomDatagridCol(ColumnType.ChooseDeleteButton, "发送方式", "DispatchConfig", ChooseButtonCommand = "ChooseDispatchConfigCommand", DeleteButtonCommand = "DeleteDispatchConfigCommand", Order = 3, MinWidth = 100, IsReadOnlySource = "DispatchConfigReadOnly")]
        public string DispatchConfig
        {
            get => _dispatchConfig;
            set
            {
                // No equality check here: every assignment, even of the same text, marks the row
                // modified and raises the notification.
                _dispatchConfig = value;
                Modify();
                OnPropertyChanged("DispatchConfig");
            }
        }

        /// <summary>
        /// 描述
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "描述", "Description")]
        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    Modify();
                    OnPropertyChanged("Description");
                }
            }
        }

        public Dictionary<string, string> DicRWMode { get => _dicRWMode; set { if (_dicRWMode != value) { _dicRWMode = value; OnPropertyChanged("DicRWMode"); } } }

        /// <summary>
        /// 读写模式，显示
        /// </summary>
        public string RWModeText
        {
            get => _rWModeText;
            set
            {
                if (_rWModeText != value)
                {
                    _rWModeText = value;
                    Modify();
                    // Reverse lookup from display text to key; a text that is not a value in
                    // DicRWMode yields a default pair whose Key is null.
                    RWModeSelectValue = DicRWMode.FirstOrDefault(m => m.Value == _rWModeText).Key;
                    OnPropertyChanged("RWModeText");
                }
            }
        }

        /// <summary>
        /// 模板选择
        /// </summary>
        public Dictionary<string, string> DicTemplateName { get => _dicTemplate; set { if (_dicTemplate != value) { _dicTemplate = value; OnPropertyChanged("DicTemplateName"); } } }

        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// 不使用通用的发送方式
        /// </summary>
        public bool DispatchConfigReadOnly { get; set; } = true;

        /// <summary>
        /// Template choices come from the parent's TemplatesViewModel; when that is null the
        /// dictionary becomes null.
        /// </summary>
        public void UpdataDicTemplateName(TopicItemsViewModel mqttItems)
        {
            DicTemplateName = mqttItems.TemplatesViewModel?.DicTemplateName;
        }

        /// <summary>
        /// Disables the dispatch chooser in WriteOnly mode, where RWModeSelectValue also clears the
        /// dispatch text.
        /// </summary>
        private bool CanBrowser()
        {
            return RWModeSelectValue != ReadWriteMode.WriteOnly.ToString();
        }

        private object DeleteLinkTag(object[] paremeters)
        {
            // Goes through the setter, so the empty value skips the duplicate search, marks the
            // row modified and raises AfterSelectTagEventHandler.
            TagPath = string.Empty;
            return null;
        }

        /// <summary>
        /// 打开变量浏览
        /// </summary>
        /// <returns></returns>
        private object ChooseLinkTag(object[] paremeters)
        {
            try
            {
                // Opens the tag browser limited to local and built-in function modules, passing
                // the current path and the project path; an empty result counts as cancel and
                // leaves TagPath unchanged.
                var path = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType>() { ModuleType.Local, ModuleType.BuildInFunction }, TagPath, DataLinkView.CurrentProjectPath); //打开变量选择界面
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
                // Assigned through the setter, so a path already used elsewhere in the tree is
                // rejected with a message.
                TagPath = path;
            }
            catch (Exception ex)
            {
                // Errors from the browser are logged and shown, never rethrown to the command.
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }
            return null;
        }

        private object DeleteDispatch(object[] paremeters)
        {
            // Replaces Setting with a fresh instance instead of changing the old one, so a model
            // that received the previous instance in SaveModel keeps it.
            Setting = new DispatcherSetting() { DispatcherPattern = DispatcherPattern.Never };
            DispatchConfig = string.Empty;
            return null;
        }

        private object OpenDispatchBrowser(object[] paremeters)
        {
            Window win = new DispatchView(new DispatchViewModel(Setting), true);
            win.Title = "生产方式";
            // The text is rebuilt from Setting only when the dialog returns true; cancelling
            // leaves DispatchConfig as it was.
            if (win.ShowDialog() == true)
            {
                DispatchConfig = GetDispatchConfig(Setting);
                Modify();
            }

            return null;
        }

        public string GetDispatchConfig(DispatcherSetting setting)
        {
            return DispatcherUtil.GetDispatchConfig(setting);
        }

        /// <summary>
        /// 外部加载发送设置
        /// </summary>
        /// <param name="str"></param>
        internal void SetSettingImport(string str)
        {
            // Only replaces Setting; the DispatchConfig text is not rebuilt here.
            Setting = DispatcherUtil.GetDispatchSetting(str);
        }

        /// <summary>
        /// 是否存在相同的变量
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsRelation(string value)
        {
            // Parent is the row collection and its Parent a tree node; the search starts one level
            // above that node's RootTreeNode and walks every child below it. A row outside such a
            // tree accepts any path.
            TopicTreeNodeViewModel root = this.Parent?.Parent as TopicTreeNodeViewModel;
            if (root == null || root.RootTreeNode == null)
            {
                return false;
            }
            var rootTreeNode = root.RootTreeNode.Parent as TopicTreeNodeViewModel;
            if (RecursionTree(rootTreeNode.ChildViewModels, value))
            {
                return true;
            }
            return false;
        }

        private void Modify()
        {
            IsModify = true;
        }

        public virtual TopicItem Clone()
        {
            DispatcherSetting dispatcherSetting = new DispatcherSetting();
            // The clone gets its own DispatcherSetting filled from Setting, so editing the copy
            // does not change this row.
            Setting.Clone(dispatcherSetting);
            // Only name, description, mode and dispatch settings are set; tag path, deadband,
            // template and custom topic are not copied.
            var cloneItem = new TopicItem()
            {
                Name = this.Name,
                Description = this.Description,
                RWModel = RWModeSelectValue,
                DispatcherConfig = dispatcherSetting
            };
            return cloneItem;
        }


        public override void Dispose()
        {
            base.Dispose();
            // Drops the reference to the owning collection after the base cleanup.
            this.TopicItemsViewModel = null;
        }

        public override void LoadModel()
        {
            // The fallback item is not stored in Model, so a later SaveModel still logs and
            // returns without writing.
            if (!(Model is TopicItem mqttItem))
            {
                mqttItem = new TopicItem();
            }

            // Setting is a separate instance, filled by the Clone call below, so edits do not
            // touch the model until it is saved.
            Setting = mqttItem.DispatcherConfig == null ? null : new DispatcherSetting();
            // The mode is applied first; its side effects build dispatch text from a Setting that
            // Clone has not filled yet, which is why DispatchConfig is rebuilt below after the
            // clone.
            RWModeSelectValue = mqttItem.RWModel;
            Name = mqttItem.Name;
            // Goes through the setter, so the duplicate search also runs at load time; when called
            // from the constructor no handler can be attached to AfterSelectTagEventHandler yet.
            TagPath = mqttItem.FullTagPath;
            mqttItem.DispatcherConfig?.Clone(Setting);
            DispatchConfig = RWModeSelectValue == ReadWriteMode.WriteOnly.ToString()
                ? string.Empty
                : DispatcherUtil.GetDispatchConfig(Setting);
            Description = mqttItem.Description;
            // Loaded after the mode, so in ReadOnly mode the number is kept while the text stays
            // "N/A": ConsumerDeadBand 2.5 gives DeadBand 2.5 and text "N/A". A stored 0 equals the
            // initial field and returns early, leaving the text the mode set; negative values are
            // ignored.
            DeadBand = mqttItem.ConsumerDeadBand;
            CustomTopic = mqttItem.CustomTopic;
            TemplateName = mqttItem.TemplateName;
        }

        public override void SaveModel()
        {
            // Without a TopicItem model nothing is written and only a trace is logged.
            var mqtt = Model as TopicItem;
            if (mqtt == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
            mqtt.Name = Name;
            mqtt.FullTagPath = TagPath;
            mqtt.Description = Description;
            mqtt.RWModel = RWModeSelectValue;
            // Setting is assigned by reference, so after saving the model and this row share one
            // DispatcherSetting until Setting is reassigned.
            mqtt.DispatcherConfig = Setting;
            // The numeric deadband is saved even in ReadOnly mode, where the text shows "N/A".
            mqtt.ConsumerDeadBand = DeadBand;
            mqtt.TemplateName = TemplateName;
            mqtt.CustomTopic = CustomTopic;
        }

        /// <summary>
        /// Depth-first search that stops at the first node reporting the same tag path; true means
        /// the path is already linked somewhere in the tree.
        /// </summary>
        private bool RecursionTree(System.Collections.ObjectModel.ObservableCollection<ZALVIRIO.SCADA.UICommon.ViewModel.TreeNodeBaseViewModel> childViewModels, string tagPath)
        {
            bool result = false;
            if (childViewModels == null || childViewModels.Count <= 0)
            {
                return result;
            }
            foreach (ZALVIRIO.SCADA.UICommon.ViewModel.TreeNodeBaseViewModel node in childViewModels)
            {
                var child = node as TopicTreeNodeViewModel;
                if (child.ExistUseSameTagPath(tagPath))
                {
                    result = true;
                    break;
                }
                if (child.ChildViewModels?.Count > 0 && RecursionTree(child.ChildViewModels, tagPath))
                {
                    result = true;
                    break;
                }

            }
            return result;
        }

        protected override bool CheckNameValid(string name)
        {
            // Rejects a name the owning collection already contains.
            if (TopicItemsViewModel.ContainsName(name))
            {
                return false;
            }

            return true;
        }
    }
}
