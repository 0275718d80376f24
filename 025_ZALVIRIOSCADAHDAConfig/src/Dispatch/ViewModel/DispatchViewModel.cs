/*
 * Edits one tag dispatcher setting and lets the user pick which tags it covers. The constructor
 * copies an ExtionDispatcherSetting into bindable properties when its pattern is not None. The
 * property setters check the interval, dead band and relative time, and Save writes the values
 * back into that same setting object. OpenSelectTag builds SelectTag rows from the available tag
 * paths, keeping earlier check states, and shows them in a popup grid run by SelectTagsViewModel.
 * That grid wraps each SelectTag in a SelectTagViewModel row whose IsCheck keeps the parent's
 * SelectedFullPaths in step. On confirmation the list becomes TagNames and the title string is
 * rebuilt from the checked entries.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.HDA.ExtensionData;
using ZALVIRIO.SCADA.HDAConfig.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace ZALVIRIO.SCADA.HDAConfig.Dispatch.ViewModel
{
    /// <summary>
    /// Binds the dispatcher settings form. The constructor, the setters and Save must agree on
    /// milliseconds for Interval and on the time-of-day part of RelativeTime.
    /// </summary>
    public class DispatchViewModel : UIModel
    {
        /// <summary>
        /// The setting passed to the constructor; it is read once there and overwritten field by
        /// field in Save.
        /// </summary>
        private readonly ExtionDispatcherSetting _setting;
        /// <summary>
        /// Every tag path the popup can offer; its order sets the row order in OpenSelectTag.
        /// </summary>
        private readonly List<string> _collection;

        /// <summary>
        /// 分发器模式
        /// </summary>
        public DispatcherPattern DispatcherPattern { get; set; }

        private List<SelectTag> tagNames;

        /// <summary>
        /// 存储变量集合
        /// </summary>
        public List<SelectTag> TagNames
        {
            get => tagNames;
            set
            {
                // Compares references only, so assigning the same list instance after its items
                // changed neither rebuilds the title nor notifies. OpenSelectTag therefore calls
                // GetTitleStr again after assigning.
                if (tagNames != value)
                {
                    tagNames = value;
                    GetTitleStr();
                    OnPropertyChanged(nameof(TagNames));
                }
            }
        }

        /// <summary>
        /// Joins the FullName of each checked tag, each followed by ";", so checked "A" and "C"
        /// give "A;C;". A null or empty list returns early and leaves TagsTitle as it was, while a
        /// list with nothing checked sets it to "".
        /// </summary>
        private void GetTitleStr()
        {
            var strTitle = string.Empty;
            if (TagNames == null || !TagNames.Any())
            {
                return;
            }
            foreach (var variable in TagNames)
            {
                if (variable.IsCheck)
                {
                    strTitle += (variable.FullName) + ";";
                }
            }
            TagsTitle = strTitle;
        }

        private string _tagsTitle = string.Empty;
        /// <summary>
        /// 分发变量集合
        /// </summary>
        public string TagsTitle
        {
            get => _tagsTitle;
            set
            {
                if (_tagsTitle != value)
                {
                    _tagsTitle = value;
                    OnPropertyChanged(nameof(TagsTitle));
                }
            }
        }

        /// <summary>
        /// 初始化标志
        /// </summary>
        public bool IsInitSetting { get; set; }

        /// <summary>
        /// In milliseconds, because the setter and RelativeTime compare it with
        /// TimeOfDay.TotalMilliseconds.
        /// </summary>
        private int _interval = 1000;

        /// <summary>
        /// 周期分发/相对时间分发间隔
        /// </summary>
        public int Interval
        {
            get => _interval;
            set
            {
                // Values below 100 or equal to the current one are ignored silently. In
                // absolute-time mode the value must also exceed the relative time of day: with
                // RelativeTime at 00:00:02 (2000 ms), 1500 is rejected. PropertyChanged still
                // fires then, so the bound control reverts to the kept value.
                if (value != _interval && value >= 100)
                {
                    if (_useAbsTime)
                    {
                        if (value > (_relativeTime.TimeOfDay.TotalMilliseconds))
                        {
                            _interval = value;
                        }
                    }
                    else
                    {
                        _interval = value;
                    }
                    OnPropertyChanged(nameof(Interval));
                }
            }
        }

        private string _deadBand;

        /// <summary>
        /// 死区百分比
        /// </summary>
        public string DeadBand
        {
            get => _deadBand;
            set
            {
                if (_deadBand != value)
                {
                    // Tries the invariant culture first, then the current culture, and always
                    // stores the invariant text. "0,5" under a comma-decimal culture becomes
                    // "0.5", and unparsable input becomes an empty string.
                    _deadBand = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double dead) || double.TryParse(value, out dead) ? dead.ToString(CultureInfo.InvariantCulture) : string.Empty;
                    OnPropertyChanged(nameof(DeadBand));
                }
            }
        }

        private bool _isAnalogTag;
        /// <summary>
        /// 是否为模拟量
        /// </summary>
        public bool IsAnalogTag
        {
            get => _isAnalogTag;
            set
            {
                if (_isAnalogTag != value)
                {
                    _isAnalogTag = value;
                    OnPropertyChanged(nameof(IsAnalogTag));
                }
            }
        }

        /// <summary>
        /// 是否使用绝对时间
        /// </summary>
        private bool _useAbsTime;
        /// <summary>
        /// Raised on every assignment with the new bool boxed as the sender.
        /// </summary>
        public event EventHandler UseAbsTimeChange;
        public bool UseAbsTime
        {
            get => _useAbsTime;
            set
            {
                // No equality check here, so assigning the same value still raises
                // UseAbsTimeChange and the property notification.
                _useAbsTime = value;
                UseAbsTimeChange?.Invoke(value, new EventArgs());
                OnPropertyChanged(nameof(UseAbsTime));
            }
        }

        private bool _isStateRecord;
        /// <summary>
        /// 是否为状态型变量
        /// </summary>
        public bool IsStateRecord
        {
            get => _isStateRecord;
            set
            {
                if (_isStateRecord != value)
                {
                    _isStateRecord = value;
                    OnPropertyChanged(nameof(IsStateRecord));
                }
            }
        }

        private Visibility _noRbVisibity;
        /// <summary>
        /// 响应式时显示可见属性
        /// </summary>
        public Visibility NoRbVisibity
        {
            get => _noRbVisibity;
            set
            {
                if (_noRbVisibity != value)
                {
                    _noRbVisibity = value;
                    OnPropertyChanged(nameof(NoRbVisibity));
                }
            }
        }

        private Visibility _noStateVisibity;
        /// <summary>
        /// 相对时间界面可见
        /// </summary>
        public Visibility NoStateVisibity
        {
            get => _noStateVisibity;
            set
            {
                if (_noStateVisibity != value)
                {
                    _noStateVisibity = value;
                    OnPropertyChanged(nameof(NoStateVisibity));
                }
            }
        }

        private bool _stateVisibity;
        /// <summary>
        /// 状态界面可见
        /// </summary>
        public bool StateVisibity
        {
            get => _stateVisibity;
            set
            {
                // Only drives NoStateVisibity; no change notification is raised for StateVisibity
                // itself.
                _stateVisibity = value;

                if (_stateVisibity)
                {
                    NoStateVisibity = Visibility.Visible;
                }
                else
                {
                    NoStateVisibity = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Only the TimeOfDay part is used, both in validation and in Save.
        /// </summary>
        private DateTime _relativeTime = DateTime.MinValue;

        /// <summary>
        /// 相对时间
        /// </summary>
        public DateTime RelativeTime
        {
            get => _relativeTime;
            set
            {
                // Accepted only when its time of day in milliseconds is below Interval. With
                // Interval 1000, 00:00:00.500 is kept, but 00:00:02 keeps the old value and raises
                // RelativeTimeVerification with "2000" as the sender. PropertyChanged fires either
                // way so the view shows the kept value.
                if (value.TimeOfDay.TotalMilliseconds < Interval)
                {
                    _relativeTime = value;
                }
                else
                {
                    var str = value.TimeOfDay.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
                    RelativeTimeVerification?.Invoke(str, new EventArgs());
                }
                OnPropertyChanged(nameof(RelativeTime));
            }
        }
        /// <summary>
        /// 相对时间变换
        /// </summary>
        public event EventHandler RelativeTimeVerification;

        /// <summary>
        /// Load order matters. Interval is set while _useAbsTime is still false, so it is not
        /// checked against the relative time. RelativeTime is set after Interval, so it is checked
        /// against the loaded interval. A stored interval under 100 leaves the default 1000.
        /// </summary>
        public DispatchViewModel(ExtionDispatcherSetting dispatch, List<string> tagsCollection)
        {
            _setting = dispatch;
            _collection = tagsCollection;
            // _stateVisibity starts false, so the relative-time panel always starts collapsed.
            if (!StateVisibity)
            {
                NoStateVisibity = Visibility.Collapsed;
            }
            // A pattern of None keeps every default and leaves IsInitSetting false.
            if (dispatch.DispatcherPattern != DispatcherPattern.None)
            {
                // Shares the setting's list instance, so later in-place changes such as Clear also
                // affect _setting.TagFullName.
                TagNames = dispatch.TagFullName;
                DispatcherPattern = dispatch.DispatcherPattern;
                Interval = dispatch.Interval;
                // Formatted invariantly so the DeadBand setter's first, invariant parse succeeds.
                DeadBand = dispatch.DeadZone.ToString(CultureInfo.InvariantCulture);
                UseAbsTime = dispatch.IsUseAbsTime;
                RelativeTime = dispatch.AbsTime;
                IsStateRecord = dispatch.IsStateRecord;
                IsInitSetting = true;
            }
        }

        public void Save()
        {
            _setting.DispatcherPattern = DispatcherPattern;
            _setting.Interval = Interval;
            // An empty or unparsable DeadBand is saved as 0.
            _setting.DeadZone = double.TryParse(DeadBand, NumberStyles.Float, CultureInfo.InvariantCulture, out double dead) ? dead : 0;
            _setting.IsUseAbsTime = UseAbsTime;
            _setting.IsStateRecord = IsStateRecord;
            // AbsTime is rebuilt as today's midnight plus RelativeTime's time of day, so
            // 00:00:00.500 becomes today at 500 ms past midnight. On load only the time of day is
            // read back, so the date part has no effect there.
            _setting.AbsTime = DateTime.MinValue;
            _setting.TagFullName = TagNames;
            _setting.AbsTime = _setting.AbsTime.AddTicks(DateTime.Now.Date.Ticks);
            _setting.AbsTime = _setting.AbsTime.AddTicks(RelativeTime.TimeOfDay.Ticks);
        }

        /// <summary>
        /// 选择添加变量
        /// </summary>
        /// <param name="tagName"></param>
        private void SelectTagDataType(string tagName)
        {
            var obj = ServerHostManager.GetServerHost().Project.Objects[tagName] as ITag;
            _ = obj.ValueType;
        }

        /// <summary>
        /// 弹窗选择变量
        /// </summary>
        public void OpenSelectTag()
        {
            // With no current tags, every path becomes an unchecked row named Item0, Item1, and so
            // on. Otherwise an existing SelectTag with a matching FullName is reused with its
            // check state, unmatched paths get a new unchecked tag named after the path, and
            // current tags whose path is no longer in _collection are dropped.
            SelectTagsViewModel tagsViewModel;
            if (TagNames == null || !TagNames.Any())
            {
                var selectTags = new List<SelectTag>();
                var i = 0;
                foreach (var path in _collection)
                {
                    var tag = new SelectTag() { Name = string.Format("Item{0}", i++), FullName = path, IsCheck = false };
                    selectTags.Add(tag);
                }

                tagsViewModel = new SelectTagsViewModel(selectTags);
            }
            else
            {
                var selectTags = new List<SelectTag>();
                foreach (var item in _collection)
                {
                    // If TagNames holds duplicate FullNames, only the first match is reused.
                    var tag = TagNames.Where(m => m.FullName == item).FirstOrDefault();
                    if (tag != null)
                    {
                        selectTags.Add(tag);
                    }
                    else
                    {
                        var newTag = new SelectTag() { Name = item, FullName = item, IsCheck = false };
                        selectTags.Add(newTag);
                    }
                }

                tagsViewModel = new SelectTagsViewModel(selectTags);
            }

            var dispatchView = new SelectTagsView(tagsViewModel);
            var autoPopup = new AutoPopFrm()
            {
                ContentSource = dispatchView
            };
            // Only an explicit true result accepts the selection; false or no result keeps
            // TagNames unchanged.
            var result = ScadaWindowManager.ShowWindow(autoPopup.CreateWindowSetting("存储信息"));
            if (result == true)
            {
                // If the grid's Model is not a List<SelectTag>, nothing is adopted.
                var selecCollection = tagsViewModel.Model as List<SelectTag>;
                if (selecCollection != null)
                {
                    TagNames = selecCollection;
                    GetTitleStr();
                }
            }
        }

        /// <summary>
        /// Empties the list in place, which does not go through the TagNames setter. It also
        /// empties the list the setting refers to when the two share an instance.
        /// </summary>
        public void Clear()
        {
            TagNames?.Clear();
            TagsTitle = string.Empty;
        }
    }

    /// <summary>
    /// A selection grid that hides every standard toolbar button but keeps the panel for three
    /// custom commands: select all, deselect all and invert.
    /// </summary>
    public class SelectTagsViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// Filled and emptied by the rows' IsCheck setters rather than by this class.
        /// </summary>
        public List<string> SelectedFullPaths { get; set; } = new List<string>();

        protected override bool IsModelMap
        {
            get;
            set;
        }

        public string EventArgs { get; set; }

        public SelectTagsViewModel(List<SelectTag> dataColumnInfo)
        {
            HiddenToolPanel = false;
            HiddenToolAddButton = true;
            HiddenToolDeleteButton = true;
            HiddenToolInsetButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolSaveButton = true;
            HiddenToolTemplateButton = true;
            HiddenToolClearButton = true;
            // Must be assigned before LoadModel, which reads Model to create the rows.
            Model = dataColumnInfo;
            // Each command can run only while at least one row exists, as the three Can methods
            // check.
            UICommand selectAll = new UICommand(SelectAll, CanSelectAll, null, "全选") { IconType = IconType.Yesdataswitch };
            UICommand cancelSelect = new UICommand(CancelSelectAll, CanCancelSelectAll, null, "取消全选") { IconType = IconType.Controlcancelallcoil };
            UICommand selectCancel = new UICommand(SelectInvert, CanSelectInvert, null, "反选") { IconType = IconType.Controlaxis };
            UICommands.Add(selectAll);
            UICommands.Add(cancelSelect);
            UICommands.Add(selectCancel);
            LoadModel();
        }

        /// <summary>
        /// 全选
        /// </summary>
        /// <returns></returns>
        private bool CanSelectAll()
        {
            if (ChildViewModels.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Casts each child with as; the children are the SelectTagViewModel rows added in
        /// LoadModel.
        /// </summary>
        private object SelectAll(object[] paremeters)
        {
            foreach (var item in this.ChildViewModels)
            {
                var vm = item as SelectTagViewModel;
                vm.IsCheck = true;
            }
            return null;
        }

        /// <summary>
        /// 取消全选
        /// </summary>
        /// <returns></returns>
        private bool CanCancelSelectAll()
        {
            if (ChildViewModels.Count > 0)
            {
                return true;
            }

            return false;
        }

        private object CancelSelectAll(object[] paremeters)
        {
            foreach (var item in this.ChildViewModels)
            {
                var vm = item as SelectTagViewModel;
                vm.IsCheck = false;
            }

            return null;
        }

        /// <summary>
        /// 反选
        /// </summary>
        private bool CanSelectInvert()
        {
            if (ChildViewModels.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Flips each row's check, so rows A checked and B unchecked become A unchecked and B
        /// checked. Each change goes through the IsCheck setter and updates SelectedFullPaths.
        /// </summary>
        private object SelectInvert(object[] paremeters)
        {
            foreach (var item in this.ChildViewModels)
            {
                var vm = item as SelectTagViewModel;
                if (vm.IsCheck == true)
                {
                    vm.IsCheck = false;
                }
                else
                {
                    vm.IsCheck = true;
                }
            }

            return null;
        }
        /// <summary>
        /// Adds one row per SelectTag in list order. A Model that is not a List&lt;SelectTag&gt;
        /// logs a warning and leaves the grid empty.
        /// </summary>
        public override void LoadModel()
        {
            var selecCollection = Model as List<SelectTag>;
            if (selecCollection == null)
            {
                Logger.Warn("Model为null");
                return;
            }

            foreach (var item in selecCollection)
            {
                var featureInfo = new SelectTagViewModel(this, item) { Name = item.Name };
                AddChild(featureInfo);
            }
        }

        /// <summary>
        /// Each row writes its check state into the SelectTag it wraps. Those are the same objects
        /// as in the list OpenSelectTag adopts, so TagsTitle reflects the grid's checks only after
        /// this has run.
        /// </summary>
        public override void SaveModel()
        {
            var selecCollection = Model as List<SelectTag>;
            if (selecCollection == null)
            {
                return;
            }

            foreach (var item in this.ChildViewModels)
            {
                item.SaveModel();
            }
        }
    }

    /// <summary>
    /// One grid row wrapping a SelectTag, with a check column, a full-path column and a description
    /// column.
    /// </summary>
    public class SelectTagViewModel : BaseCustomDataGridRow
    {
        protected override bool IsModelMap
        {
            get;
            set;
        }
        /// <summary>
        /// The owning grid; the IsCheck setter uses it, so it must be set before IsCheck is first
        /// assigned.
        /// </summary>
        private SelectTagsViewModel _selectEventArgsViewModel { get; set; }

        private bool _isCheck;
        [CustomDatagridCol(ColumnType.Check, "选取", nameof(IsCheck))]
        public bool IsCheck
        {
            get => _isCheck;
            set
            {
                if (_isCheck != value)
                {
                    _isCheck = value;
                    // Checking adds the path only if it is absent, and unchecking removes one
                    // occurrence. The duplicate guard keeps repeated checks from listing a path
                    // twice.
                    if (value == true && !_selectEventArgsViewModel.SelectedFullPaths.Contains(FullPathName))
                    {
                        _selectEventArgsViewModel.SelectedFullPaths.Add(FullPathName);
                    }
                    else if (value == false)
                    {
                        _selectEventArgsViewModel.SelectedFullPaths.Remove(FullPathName);
                    }

                    OnPropertyChanged(nameof(IsCheck));
                }
            }
        }

        private string _FullPathName;

        [CustomDatagridCol(ColumnType.Text, "全路径", nameof(FullPathName), MinWidth = 200)]
        public string FullPathName
        {
            get => _FullPathName;
            set
            {
                if (_FullPathName != value)
                {
                    _FullPathName = value;
                    OnPropertyChanged(nameof(FullPathName));
                }
            }
        }

        private string _description;

        [CustomDatagridCol(ColumnType.Text, "描述", nameof(Description))]
        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public SelectTagViewModel(SelectTagsViewModel parent, SelectTag model)
        {
            // Set before LoadModel because LoadModel assigns IsCheck, whose setter uses the
            // parent's SelectedFullPaths.
            _selectEventArgsViewModel = parent;
            Model = model;
            LoadModel();
        }

        /// <summary>
        /// FullPathName is assigned before IsCheck so a checked model adds its own path, not null,
        /// to the parent's SelectedFullPaths.
        /// </summary>
        public override void LoadModel()
        {
            var tagmodel = Model as SelectTag;
            Name = tagmodel.Name;
            FullPathName = tagmodel.FullName;
            IsCheck = tagmodel.IsCheck;
        }

        /// <summary>
        /// Copies only IsCheck back; Name and FullName in the model are not changed.
        /// </summary>
        public override void SaveModel()
        {
            var tagmodel = Model as SelectTag;
            tagmodel.IsCheck = IsCheck;
        }
    }
}
