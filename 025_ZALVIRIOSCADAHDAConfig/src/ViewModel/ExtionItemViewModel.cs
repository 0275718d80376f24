/*
 * Edits one extension item as a row of a configurable data grid, keeping an ExtionItem model and
 * its editable columns in step. LoadModel copies the model into properties and SaveModel copies
 * them back. The extension domain drives the rest: changing it reloads the tags whose extended
 * domain matches it and rebuilds the device list. From those tags the storage-column dialog builds
 * the column set, and the trigger dialog offers the checked columns. The item's setters also keep
 * derived text in step: the trigger text follows the dispatcher setting, the condition summary
 * follows the script, and the asset code follows the device path.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.HDA.ExtensionData;
using ZALVIRIO.SCADA.HDAConfig.Dispatch.View;
using ZALVIRIO.SCADA.HDAConfig.Dispatch.ViewModel;
using ZALVIRIO.SCADA.HDAConfig.View;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    /// <summary>
    /// Grid row view model for one extension item. Commands open the trigger, condition and storage
    /// dialogs, and the setters keep derived values consistent.
    /// </summary>
    public class ExtionItemViewModel : BaseCustomDataGridRow
    {
        private readonly IProject _project = ZALVIRIO.SCADA.Common.ServerHostManager.GetServerHost().Project;
        private string _ExtionsionDomain;
        private string _description;
        /// <summary>
        /// Tags of the project whose extended domain contains this item's domain. GetTags refills
        /// the list and GetDeviceFullName reads it.
        /// </summary>
        private List<ITag> _tags = new List<ITag>();
        private bool _initComplete = false;
        private string _DataColumnStr;
        private string _deviceFullName;
        /// <summary>
        /// Device paths offered by the device combo box, built from the IO tags in Tags, with each
        /// key equal to its value.
        /// </summary>
        private Dictionary<string, string> _deviceFullNameDic = new Dictionary<string, string>();
        /// <summary>
        /// Data type values mapped to display names, used to name and filter storage columns.
        /// </summary>
        private Dictionary<int, string> _dicDataType = new Dictionary<int, string>();
        private string _AssetCode;
        private string _conditionScript;
        private string _conditionScriptStr;
        private string _dispatchConfig;
        private ExtionDispatcherSetting _setting;
        private DataColumnInfo _DataColumnInfo;

        /// <summary>
        /// Tag
        /// </summary>
        public List<ITag> Tags
        {
            // The setter raises no change notification. GetTags clears and refills this same list
            // in place.
            get { return _tags; }
            set
            {
                if (value != _tags)
                {
                    _tags = value;
                }
            }
        }


        #region 命令

        /// <summary>
        /// 选择触发条件
        /// </summary>
        public UICommand DispatchSelectCommand { get; set; }

        public UICommand DeletDispatchCommand { get; set; }

        /// <summary>
        /// 配置条件
        /// </summary>
        public UICommand ConditionCommand { get; set; }
        
        public UICommand DeleteConditionCommand { get; set; }

        /// <summary>
        /// 存储信息
        /// </summary>
        public UICommand OpenColumnCommand { get; set; }

        /// <summary>
        /// 删除存储信息
        /// </summary>
        public UICommand DeleteColumnCommand { get; set; }

        #endregion

        /// <summary>
        /// 数据类型
        /// </summary>
        public Dictionary<int, string> DicDataType
        {
            get { return _dicDataType; }
            set
            {
                if (_dicDataType != value)
                {
                    _dicDataType = value;
                    OnPropertyChanged("DicDataType");
                }
            }
        }

        /// <summary>
        /// Set to true for every row of this type.
        /// </summary>
        protected override bool IsModelMap { get; set; } = true;


        /// <summary>
        /// A null item is replaced by a new ExtionItem so the row always has a model to load and
        /// save.
        /// </summary>
        public ExtionItemViewModel(ExtionItemsViewModel parent, ExtionItem extionItem)
        {
            if (extionItem == null)
            {
                extionItem = new ExtionItem();
            }
            Parent = parent;
            Model = extionItem;
            DispatchSelectCommand = new UICommand(OpendDispatch);
            DeletDispatchCommand = new UICommand(DeleteDispatchSetting);
            ConditionCommand = new UICommand(OpenConditionScript);
            DeleteConditionCommand = new UICommand(DeleteScript);
            OpenColumnCommand = new UICommand(OpenColumnBrowser);
            DeleteColumnCommand = new UICommand(DeleteColumnBrowser);
            // Built before LoadModel so the data type table is ready. BYTES is removed, so tags of
            // that type never become storage columns, because GetDataColumnInfo skips any type
            // missing from this table.
            DicDataType = EnumHelper.ConvertEnumToDictionary<ZALVIRIO.SCADA.IOCore.Tag.DataType, int, string>();
            DicDataType.Remove((int)DataType.BYTES);


            LoadModel();
        }

        /// <summary>
        /// Property order matters here. ExtionsionDomain is set first because a change from a
        /// non-empty domain clears the storage, trigger, condition and device values. The values
        /// assigned after it are then not wiped.
        /// </summary>
        public override void LoadModel()
        {
            var obj = Model as ExtionItem;
            if (obj == null)
            {
                ZALVIRIO.SCADA.Common.Log.Logger.Info("Model is Null");
                return;
            }

            try
            {
                // ExtionsionDomain is set before the values it can clear. Its setter clears them
                // only when the old domain was non-empty, so the first load of a fresh row wipes
                // nothing.
                Name = obj.Name;
                ExtionsionDomain = obj.ExtendedDomain;
                DataColumnInfo = obj.DataColumnInfo;
                Description = obj.Description;
                Setting = obj.ExtionDispatcherSetting;
                ConditionScriptStr = obj.ConditionScript;
                Description = obj.Description;
                // AssetCode is loaded before DeviceFullName, whose setter replaces it with the
                // code of the matching device. If no device matches, the asset code becomes empty.
                AssetCode = obj.AssetCode;
                DeviceFullName = obj.DeviceFullName;
                _initComplete = true;
                // The ExtionsionDomain setter has already run these when the domain changed.
                // Calling them again makes sure the tag list and device list are filled even when
                // the domain was unchanged.
                GetTags();
                GetDeviceFullName();
                if (DataColumnInfo != null && DataColumnInfo.DataInfos.Any())
                {
                    // Rebuilds the grid text from the checked columns only when some columns are
                    // stored.
                    DataColumnStr = ConvertColumnStr(DataColumnInfo);
                }
            }
            catch (Exception ex)
            {
                ZALVIRIO.SCADA.Common.Log.Logger.Exception(ex);
            }
            // Every setter above sets IsModify. Resetting it here means a freshly loaded row
            // counts as unmodified, even when loading throws.
            IsModify = false;
        }
        public override void SaveModel()
        {
            var obj = Model as ExtionItem;
            if (obj == null)
            {
                ZALVIRIO.SCADA.Common.Log.Logger.Info("Model is Null");
                return;
            }
            try
            {
                obj.Name = Name;
                obj.ExtendedDomain = ExtionsionDomain;
                obj.Description = Description;
                obj.ExtionDispatcherSetting = Setting;
                obj.ConditionScript = ConditionScriptStr;
                obj.DataColumnInfo = DataColumnInfo;
                // The trigger's tag list is written out separately from the setting. It is null
                // when no setting exists.
                obj.TagFullName = Setting?.TagFullName;
                obj.AssetCode = AssetCode;
                obj.DeviceFullName = DeviceFullName;
            }
            catch (Exception ex)
            {
                ZALVIRIO.SCADA.Common.Log.Logger.Exception(ex);
            }
        }


        [CustomDatagridCol(ColumnType.TextBox, "名称", "Name", Order = 0, LanguageSourceKey = "Name")]
        public override string Name
        {
            get { return base.Name; }
            set
            {
                if (value != base.Name)
                {
                    base.Name = value;

                    // When the name changes, the reference view is asked to show the new FullName.
                    // The change notification below is raised even when the value did not change.
                    ScadaWindowManager.GetInstance<IReferenceView>()?.Display(new []{ FullName });
                }
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// 扩展域
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "扩展域", "ExtionsionDomain", Order = 1, MinWidth = 200, MaxWidth = 300, LanguageSourceKey = "ExtendedDomain")]
        public string ExtionsionDomain
        {
            get { return _ExtionsionDomain; }
            set
            {
                // On a domain change, the old domain's data is cleared first, but only when there
                // was a previous domain. Then the matching tags and device paths are reloaded.
                if (_ExtionsionDomain != value)
                {
                    if (!string.IsNullOrEmpty(_ExtionsionDomain))
                    {
                        ClearDataInfo();
                    }
                    _ExtionsionDomain = value;
                    IsModify = true;
                    OnPropertyChanged("ExtionsionDomain");
                    GetTags();
                    GetDeviceFullName();
                }
            }
        }

        /// <summary>
        /// Resets everything derived from the domain. The storage text and columns become empty,
        /// the trigger becomes a new Manual setting, and the condition summary and device path are
        /// emptied. It also empties the device list. Errors are logged as warnings and not thrown.
        /// </summary>
        private void ClearDataInfo()
        {
            try
            {
                DataColumnStr = string.Empty;
                DispatchConfig = string.Empty;
                // Assigning through Setting regenerates DispatchConfig from the new Manual
                // setting, which replaces the emptied trigger text set just above.
                Setting = new ExtionDispatcherSetting() { DispatcherPattern = DispatcherPattern.Manual };
                ConditionScript = string.Empty;
                DataColumnInfo = new DataColumnInfo() { DataInfos = new Dictionary<string, ColumnDataFormatter>() };
                DeviceFullName = string.Empty;
                DeviceFullNameDic.Clear();
                _initComplete = false;
            }
            catch (Exception ex)
            {
                 ZALVIRIO.SCADA.Common.Log.Logger.Warn("ClearDataInfo Error:"+ex.Message);
            }
        }

        /// <summary>
        /// 存储信息
        /// </summary>
        [CustomDatagridCol(ColumnType.ComboTextbox, "存储信息", "DataColumnStr", ChooseButtonCommand = "OpenColumnCommand", DeleteButtonCommand= "DeleteColumnCommand", Order = 2, MinWidth = 200, MaxWidth = 300)]
        public string DataColumnStr
        {
            get { return _DataColumnStr; }
            set
            {
                // This is the text shown in the grid, for example "Temp;Pressure;".
                // ConvertColumnStr builds it from the checked columns.
                if (_DataColumnStr != value)
                {
                    _DataColumnStr = value;
                    IsModify = true;
                    OnPropertyChanged("DataColumnStr");
                }
            }
        }

        /// <summary>
        /// 设备全路径
        /// </summary>
        [CustomDatagridCol(ColumnType.ComboBox, "设备全路径", "DeviceFullName", MinWidth = 90, Order = 3, ComboBoxItemSource = "DeviceFullNameDic", ComboBoxTxtDataSource = "DeviceFullName")]
        public string DeviceFullName
        {
            get { return _deviceFullName; }
            set
            {
                // Choosing a device path looks up that device's asset code and assigns it. That
                // also marks the row as modified.
                if (_deviceFullName != value)
                {
                    _deviceFullName = value;
                    AssetCode =  ChoseDevice(_deviceFullName);
                    OnPropertyChanged("DeviceFullName");
                }
            }
        }

        /// <summary>
        /// Looks up the project's "IO" object as a DAQManager and takes the first device whose
        /// FullName equals the given path. It returns that device's AssetsCode, or an empty string
        /// when no device matches.
        /// </summary>
        private string ChoseDevice(string fullName)
        {
            string assetCode = string.Empty;
            var device = (ServerHostManager.GetServerHost().Project.Objects["IO"] as ZALVIRIO.SCADA.IOCore.DAQManager).Devices.Values.Where(m => m.FullName == fullName).FirstOrDefault();
            if (device != null)
            {
               return  device.AssetsCode; 
            }
            return assetCode;
        }

        public Dictionary<string, string> DeviceFullNameDic
        {
            get { return _deviceFullNameDic; }
            set
            {
                if (_deviceFullNameDic != value)
                {
                    _deviceFullNameDic = value;
                    OnPropertyChanged("DeviceFullNameDic");
                }
            }
        }

        [CustomDatagridCol(ColumnType.TextBox, "设备编码", "AssetCode", Order = 4, MinWidth = 100, MaxWidth = 150)]
        public string AssetCode
        {
            get { return _AssetCode; }
            set
            {
                if (_AssetCode != value)
                {
                    _AssetCode = value;
                    IsModify = true;
                    OnPropertyChanged("AssetCode");
                }
            }
        }

        /// <summary>
        /// Reads and writes the same backing field as ExtionsionDomain. Its setter only stores the
        /// value, marks the row modified and raises the DataInfo notification.
        /// </summary>
        public string DataInfo
        {
            get { return _ExtionsionDomain; }
            set
            {
                if (_ExtionsionDomain != value)
                {
                    _ExtionsionDomain = value;
                    IsModify = true;
                    OnPropertyChanged("DataInfo");
                }
            }
        }

        /// <summary>
        /// 条件
        /// </summary>
        [CustomDatagridCol(ColumnType.ComboTextbox, "条件", "ConditionScript", Order = 6, ChooseButtonCommand = "ConditionCommand", DeleteButtonCommand = "DeleteConditionCommand",  MinWidth = 220, MaxWidth = 220)]
        public string ConditionScript
        {
            // Short form shown in the grid: the first line of ConditionScriptStr.
            get { return _conditionScript; }
            set
            {
                if (_conditionScript != value)
                {
                    _conditionScript = value;
                    IsModify = true;

                    OnPropertyChanged("ConditionScript");
                }
            }

        }

        public string ConditionScriptStr
        {
            get { return _conditionScriptStr; }
            set
            {
                // For example, the script "a > 1\r\nb < 2" shows as "a > 1". An empty script gives
                // a single empty line, so the summary becomes empty.
                if (_conditionScriptStr != value)
                {
                    _conditionScriptStr = value;
                    ConditionScript = value.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).First();
                    IsModify = true;

                    OnPropertyChanged("ConditionScriptStr");
                }
            }

        }

        [CustomDatagridCol(ColumnType.ComboTextbox, "触发条件", "DispatchConfig", Order = 7, ChooseButtonCommand = "DispatchSelectCommand", DeleteButtonCommand = "DeletDispatchCommand", DataGridColTextDialogEditable =false ,ToolTipSource ="DispatchConfig",MinWidth = 200)]
        public string DispatchConfig
        {
            get { return _dispatchConfig; }
            set
            {
                // Parsing the new text into the setting runs before the change notification, so
                // listeners see a setting that already matches the text.
                if (_dispatchConfig != value)
                {
                    _dispatchConfig = value;
                    ConvertToSetting(value);
                    IsModify = true;
                    OnPropertyChanged("DispatchConfig");
                }
            }

        }

        [CustomDatagridCol(ColumnType.TextBox, "描述", "Description", Order = 8)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    IsModify = true;
                    OnPropertyChanged("Description");
                }
            }
        }
        /// <summary>
        /// Dispatcher setting behind the trigger column. It is null when no trigger is set.
        /// </summary>
        public ExtionDispatcherSetting Setting
        {
            get { return _setting; }
            set
            {
                if (_setting != value)
                {
                    // The field is assigned before DispatchConfig is regenerated. DispatchConfig's
                    // setter then parses the text back into this same object. Assigning null
                    // leaves DispatchConfig as it was.
                    _setting = value;
                    if (_setting != null)
                    {
                        DispatchConfig = GetDispatchConfig(_setting);
                    }

                    OnPropertyChanged("Setting");
                }


            }
        }
        public DataColumnInfo DataColumnInfo
        {
            get { return _DataColumnInfo; }
            set
            {
                // Unlike the other setters, this one neither marks the row modified nor raises a
                // notification. Callers update DataColumnStr and IsModify themselves.
                if (_DataColumnInfo != value)
                {
                    _DataColumnInfo = value;

                }


            }
        }
        /// <summary>
        /// Writes straight to the field, bypassing the Setting setter so the text is not
        /// regenerated again. Empty text removes the setting. Otherwise the parsed setting is
        /// copied into the existing object, or into a new one when there is none.
        /// </summary>
        private void ConvertToSetting(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                _setting = null;
                return;
            }
            _setting = _setting ?? new ExtionDispatcherSetting();
            DispatcherUtil.GetDispatchSetting(str).Clone(_setting);
        }

        /// <summary>
        /// Derives each IO tag's device path by removing "." plus the tag name from its full name.
        /// For example, "Line1.Pump.Speed" with name "Speed" gives "Line1.Pump". Tags on the same
        /// device share one entry.
        /// </summary>
        public void GetDeviceFullName()
        {
            DeviceFullNameDic.Clear();
            foreach (var tag in Tags)
            {
                if (tag is IIOTag)
                {
                    var fullName = tag.FullName.Replace("." + tag.Name, "");
                    DeviceFullNameDic[fullName] = fullName;
                }
            }
        }

        /// <summary>
        /// Empties the trigger text, and with it the setting, then sets Setting to null.
        /// </summary>
        private object DeleteDispatch(object[] paremeters)
        {
            DispatchConfig = string.Empty;
            Setting = null;
            return null;
        }
        /// <summary>
        /// 选择触发条件
        /// </summary>
        private object OpendDispatch(object[] paremeters)
        {
            // Edits the current setting, or a new one when none exists. Only the checked storage
            // columns' full names are offered to the dialog.
            ExtionDispatcherSetting setting =null;
            if (Setting == null)
            {
                 setting = new ExtionDispatcherSetting();
            }
            else
            {
                setting = Setting;
            }

            List<string> dispatchConfigCol = DataColumnInfo?.DataInfos?.Values.Where(m => m.IsCheck == true).Select(m => m.FullName).ToList();
            DispatchView dispatchView = new DispatchView(new DispatchViewModel(setting, dispatchConfigCol) { NoRbVisibity=Visibility.Collapsed,StateVisibity=true})
            {
                Title = "触发条件"
            };
            if (dispatchView.ShowDialog() ==true)
            {
                // When Setting already holds this object, the Setting assignment below sees no
                // change and regenerates nothing. DispatchConfig is therefore set explicitly
                // first.
                DispatchConfig= GetDispatchConfig(setting);
                Setting = setting;
                IsModify = true;
            }

            return null;
        }
        /// <summary>
        /// Turns a dispatcher setting into the text shown in the trigger column, using
        /// DispatcherUtil.
        /// </summary>
        public static string GetDispatchConfig(DispatcherSetting setting)
        {
            return DispatcherUtil.GetDispatchConfig(setting);
        }
        /// <summary>
        /// 配置脚本
        /// </summary>
        private object OpenConditionScript(object[] paremeters)
        {
            try
            {
                // The dialog is seeded with the full script. On OK, the editor text is saved and
                // stored, which also refreshes the one-line summary. Failures are logged as
                // warnings.
                ConditionViewModel conditionViewModel = new ConditionViewModel(ConditionScriptStr);
                CondtionScriptConfigView ConditionView = new CondtionScriptConfigView(conditionViewModel) { Owner = Application.Current.MainWindow };
                if (ConditionView.ShowDialog() == true)
                {
                    conditionViewModel.Script = ConditionView.Editor.Text;
                    conditionViewModel.Save();
                    ConditionScriptStr = conditionViewModel.Script;
                }

            }
            catch (Exception e)
            {
                ZALVIRIO.SCADA.Common.Log.Logger.Warn("配置脚本失败" + e.Message);
                return null;
            }

            return null;
        }

        private object DeleteScript(object[] paremeters)
        {
            // An empty script also empties the summary column through the ConditionScriptStr
            // setter.
            ConditionScriptStr = string.Empty;
            return null;
        }

        private object DeleteDispatchSetting(object[] paremeters)
        {
            // Clearing the trigger means a new Manual setting, not null. The Setting setter then
            // refreshes DispatchConfig to match it.
            Setting = new ExtionDispatcherSetting() { DispatcherPattern = DispatcherPattern.Manual };
            return null;
        }


        /// <summary>
        /// 打开存储信息
        /// </summary>
        private object OpenColumnBrowser(object[] paremeters)
        {
            // Rebuilds the columns from the current tags and keeps earlier check marks for columns
            // that still exist. With no tags, the rebuilt set is null and the saved set is merged
            // into an empty one.
            var info = GetDataColumnInfo(ExtionsionDomain);
            if (DataColumnInfo != null && DataColumnInfo.DataInfos != null)
            {
                DataColumnInfo = MergDataColumnInfo(info, DataColumnInfo);
            }
            else
            {
                DataColumnInfo = info;
            }
            if (DataColumnInfo == null || DataColumnInfo.DataInfos == null)
            {
                return null;
            }

            if (!DataColumnInfo.DataInfos.Any())
            {
                // This message tells the user that the extension domain has no associated tags.
                ScadaWindowManager.ShowMessage("该扩展域没有关联的变量！");
            }
           

            if (DataColumnInfo == null)
            {
                return null;
            }

            if (DataColumnInfo.DataInfos == null || !DataColumnInfo.DataInfos.Any())
            {
                return null;
            }
            var viewModel = new SelectArgsViewModel(DataColumnInfo, DeviceFullName);
            SelectEventArgsView selectEventArgsView = new SelectEventArgsView(viewModel);
            // The dialog title is "存储信息" (storage information). On OK, the dialog's model replaces
            // the column set. On cancel, the merged set built above is kept.
            if (ScadaWindowManager.ShowWindow(new AutoPopFrm() { ContentSource = selectEventArgsView }.CreateWindowSetting("存储信息")) == true)
            {
                if (viewModel.Model is DataColumnInfo mm)
                {
                    DataColumnInfo = mm;
                }
            }

            // Trigger tags are pruned to the checked storage columns. For example, if A and B were
            // trigger tags and only A is still checked, only A is kept.
            if (Setting?.TagFullName!=null)
            {
                List<string> tagNames = DataColumnInfo?.DataInfos?.Values.Where(m => m.IsCheck == true).Select(m => m.FullName).ToList();
                var list = Setting.TagFullName.Where(m => tagNames.Contains(m.FullName)).ToList();
                Setting.TagFullName = list;
            }
            IsModify = true;
            // The grid text is rebuilt even when the dialog was cancelled, because the merge may
            // have dropped columns.
            DataColumnStr = ConvertColumnStr(DataColumnInfo);
            return null;
        }

        /// <summary>
        /// 拼接存储信息
        /// </summary>
        /// <param name="dataColumnInfo"></param>
        /// <returns></returns>
        private string ConvertColumnStr(DataColumnInfo dataColumnInfo)
        {
            string combinationColumn = string.Empty;
            if (dataColumnInfo == null || dataColumnInfo?.DataInfos == null)
            {
                return combinationColumn;
            }

            foreach (var data in dataColumnInfo.DataInfos)
            {
                if (data.Value.IsCheck)
                {
                    combinationColumn = combinationColumn + data.Value.Name + ";";
                }
            }

            return combinationColumn;
        }

        private object DeleteColumnBrowser(object[] parameters)
        {
            // Deleting storage information clears every domain-derived value, not only the
            // columns.
            ClearDataInfo();
            return null;
        }

        /// <summary>
        /// Rebuilds Tags from every object known to the reference service. Plain objects are
        /// checked directly, and view models are checked through their Model. An empty domain, or
        /// no references, leaves Tags empty.
        /// </summary>
        public void GetTags()
        {
            Tags.Clear();
            if (string.IsNullOrEmpty(ExtionsionDomain))
            {
                return;
            }

            var refObjs = ScadaWindowManager.GetInstance<IReferenceAccess>().GetAllRefObjects();

            if (refObjs == null || refObjs.Count <= 0)
            {
                return;
            }

            foreach (var refObj in refObjs)
            {
                if (string.IsNullOrEmpty(refObj.Key) || refObj.Value == null)
                {
                    continue;
                }

                if (refObj.Value is BaseObject baseModelOrTag)
                {

                    HandleModel(baseModelOrTag);
                }
                else if (refObj.Value is BaseViewModel baseViewModel)
                {

                    HandleViewModel(baseViewModel);
                }


            }
        }
        /// <summary>
        /// Builds one column per distinct tag full name, keyed by that name. Each tag's type comes
        /// from its class type, using the IO-tag lookup when the class type contains "IOTag". It
        /// returns null when there are no tags.
        /// </summary>
        private DataColumnInfo GetDataColumnInfo(string extionDomain)
        {
            if (Tags == null || !Tags.Any())
            {
                return null;
            }
            var DataColumns = new DataColumnInfo();
            DataColumns.DataInfos = new Dictionary<string, ColumnDataFormatter>();
            foreach (var tag in Tags)
            {
                if (DataColumns.DataInfos.ContainsKey(tag.FullName))
                {
                    continue;
                }
                var classType = tag.ClassType;
              
                int dataType = 0;
                if (classType.Contains("IOTag"))
                {
                    dataType = (int)DataTypeHelper.GetIOTagDataTypeFromClassType(tag.ClassType);
                }
                else
                {
                    dataType = (int)DataTypeHelper.GetTagDataTypeFromClassType(tag.ClassType);
                }
                // Types missing from DicDataType, such as BYTES, produce no column.
                if (!DicDataType.TryGetValue(dataType, out var data))
                {
                    continue;
                }
                // Every type other than Boolean, String and Datetime is treated as analog.
                var bAnag = data != "Boolean" && data != "String" && data != "Datetime";
                ColumnDataFormatter columnData = new ColumnDataFormatter()
                {
                    FullName = tag.FullName,
                    Name = tag.Name,
                    DataType = data,
                    IsAnlog = bAnag
                };
                DataColumns.DataInfos[tag.FullName] = columnData;


            }

            return DataColumns;
        }



        /// <summary>
        /// Unwraps a view model to its BaseObject model. View models without one are ignored.
        /// </summary>
        private void HandleViewModel(BaseViewModel viewModel)
        {
            var item = viewModel.Model as BaseObject;
            if (item == null)
            {
                return;
            }

            HandleModel(item);
        }

        private void HandleModel(BaseObject item)
        {

            if (item is ITag tag)
            {
                // Matching is a substring test on trimmed text. For example, domain "Area1"
                // matches a tag domain of "Area1,Area2", and also "Area10". GetTags guarantees the
                // domain is not empty here.
                if (tag.ExtendedDomain != null && tag.ExtendedDomain.Trim().Contains(ExtionsionDomain.Trim()))
                {
                    Tags.Add(tag);
                }
            }
        }

        /// <summary>
        /// The freshly built columns win. Only the IsCheck flag is copied from saved columns with
        /// the same key. Saved columns whose tag no longer matches are dropped, and new columns
        /// keep their default check state.
        /// </summary>
        private DataColumnInfo MergDataColumnInfo(DataColumnInfo newInfo, DataColumnInfo saveInfo)
        {
            if (newInfo == null)
            {
                newInfo = new DataColumnInfo();
            }

            foreach (var keyValuePair in newInfo.DataInfos)
            {
                if (saveInfo.DataInfos.ContainsKey(keyValuePair.Key))
                {
                    newInfo.DataInfos[keyValuePair.Key].IsCheck = saveInfo.DataInfos[keyValuePair.Key].IsCheck;
                }
            }
            return newInfo;
        }
    }
}
