/*
 * Row view model for one event item in an editable data grid. It copies an EventItem into bindable
 * properties and fills the event source, module and event-name combo boxes from the server host's
 * event bus. SaveModel writes the values back to that same EventItem. The setters cascade: setting
 * MoudleName rebuilds the event-name list and selects its first event, and setting EventName
 * discards the argument filter. EventSource, MoudleName and EventName each call
 * ChangeCurrentEventInfo, which finds the IEventInfo that AddArgs and OpenCommonView use to edit
 * that filter.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.EventBus.Interface;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.NotificationConfig.View;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Event;
using System.Linq;
using ZALVIRIO.SCADA.Helper;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class EventItemViewModel : BaseCustomDataGridRow
    {
        /// <summary>
        /// A null model is replaced with an empty EventItem. The alarm-level dictionary and both
        /// commands are created before LoadModel runs, because GetEventDic takes its first key as
        /// the default level.
        /// </summary>
        public EventItemViewModel(EventItem eventItem)
        {
            if (eventItem == null) eventItem = new EventItem();
            DicAlarmLevel = EnumHelper.ConvertEnumToDictionary<AlarmLevel, int, string>();
            AddArgCommand = new UICommand(new DelegateCommand(AddArgs));
            DeletArgCommand = new UICommand(new DelegateCommand(ClearArgs));
            Model = eventItem;
            LoadModel();
        }

        /// <summary>
        /// Bound to the delete button of the parameter column (DeleteButtonCommand); it runs
        /// ClearArgs.
        /// </summary>
        public UICommand DeletArgCommand { get; set; }
        /// <summary>
        /// Bound to the choose button of the parameter column (ChooseButtonCommand); it runs
        /// AddArgs.
        /// </summary>
        public UICommand AddArgCommand { get; set; }
        /// <summary>
        /// Read through IsReadOnlySource on the parameter column, and it starts as true.
        /// </summary>
        public bool ReadOnly { get; set; } = true;
        

        /// <summary>
        /// Maps each event source ("Localhost" when the source is blank) to its
        /// module-to-event-name table. GetEventDic clears and rebuilds it on every call.
        /// </summary>
        public Dictionary<string, EventNameInfo> Events_Dic = new Dictionary<string, EventNameInfo>();
        /// <summary>
        /// The keys are the internal names stored in the model, and the values are the texts the
        /// combo box shows.
        /// </summary>
        public Dictionary<string, string> MoudleNames_Dic { get => moduleNames_Dic; set { if (moduleNames_Dic != value) { moduleNames_Dic = value; OnPropertyChanged("MoudleNames_Dic"); } } }
        public Dictionary<string, string> EventNames_Dic { get => eventNames_Dic; set { if (eventNames_Dic != value) { eventNames_Dic = value; OnPropertyChanged("EventNames_Dic"); } } }
        public Dictionary<string, string> EventSrc_Dic { get => eventSrc_Dic; set { if (eventSrc_Dic != value) { eventSrc_Dic = value; OnPropertyChanged("EventSrc_Dic"); } } }

        /// <summary>
        /// These are the backing fields of the three dictionary properties above. Writing to them
        /// directly raises no change notification.
        /// </summary>
        public Dictionary<string, string> moduleNames_Dic = new Dictionary<string, string>();
        public Dictionary<string, string> eventNames_Dic = new Dictionary<string, string>();
        public Dictionary<string, string> eventSrc_Dic = new Dictionary<string, string>();
        public BaseEventArgsFilter EventFilter { get; set; }
        Dictionary<int, string> _DicAlarmLevel = new Dictionary<int, string>();

        #region LoadModel
        /// <summary>
        /// GetEventDic runs first and picks a default source, module, event and level. Saved values
        /// are applied on top only when the model has a Name, so an item without a name keeps those
        /// defaults.
        /// </summary>
        public override void LoadModel()
        {
            if (Model == null) return;
            EventItem eventItem = Model as EventItem;
            GetEventDic();
            if (eventItem.Name != null)
            {
                Name = eventItem.Name;

                // An empty saved source leaves the default source chosen by GetEventDic in place.
                if (!string.IsNullOrEmpty(eventItem.EventSource))
                    EventSource = eventItem.EventSource;

                // The MoudleName setter rebuilds EventNames_Dic and selects its first event, so
                // the saved EventName has to be assigned after it.
                MoudleName = eventItem.ModuleName;
                EventName = eventItem.EventName;
                // The filter is restored after EventName because the EventName setter sets
                // EventFilter to null and clears EventArgs.
                EventFilter = eventItem.EventFilter;
                if (EventFilter != null)
                {
                    EventArgs = EventFilter.GetFilterDisplay();
                }
                EventText = EventName;
                Description = eventItem.Description;
                // The enum's default value counts as "not set", so the default level from
                // GetEventDic is kept.
                if (eventItem.Level != default(AlarmLevel))
                    AlarmLevel = (int)eventItem.Level;
            }
        }
        #endregion

        #region GetEventDic
        /// <summary>
        /// 获取下拉条信息
        /// </summary>
        List<IEventInfo> _eventInfos;
        private void GetEventDic()
        {
            // The event infos are kept in _eventInfos so that ChangeCurrentEventInfo can search
            // them later.
            _eventInfos = ServerHostManager.GetServerHost().Project.EventManager.EventBus.GetEventInfos();
            Dictionary<string, ModuleSysInfo> modules = ServerHostManager.GetModuleSysInfos();
            Events_Dic.Clear();
            foreach (var item in _eventInfos)
            {
                var eventSource = item.EventSource;
                if (string.IsNullOrWhiteSpace(item.EventSource))
                    eventSource = "Localhost";
                // Repeated infos for the same source, module and event collapse into one entry,
                // because EventNameInfo.Add overwrites the same key.
                if (Events_Dic.ContainsKey(eventSource))
                {
                    Events_Dic[eventSource].Add(item.ModuleName, item.EventName);
                }
                else
                {
                    var envetNameInfo = new EventNameInfo();
                    envetNameInfo.Add(item.ModuleName, item.EventName);
                    Events_Dic[eventSource] = envetNameInfo;
                }

                // The first host module key that contains the info's module name as a substring is
                // used. MoudleNames_Dic is not cleared between calls, and the ContainsKey checks
                // keep the first display name found for each module.
                var moduleKey = modules.Keys.Where(t => t.Contains(item.ModuleName)).FirstOrDefault();//可能存在多种Configuration
                if (moduleKey != null && modules.ContainsKey(moduleKey))
                {
                    string moduleDisplayName = modules[moduleKey].DisplayName;
                    if (!MoudleNames_Dic.ContainsKey(item.ModuleName))
                        MoudleNames_Dic.Add(item.ModuleName, moduleDisplayName);
                }
                else
                {
                    // A module that has no matching host module falls back to the info's
                    // DisplayModuleName. If that is empty the module gets no entry, so it cannot
                    // be chosen in the module combo box.
                    if (!String.IsNullOrEmpty(item.DisplayModuleName)&& !MoudleNames_Dic.ContainsKey(item.ModuleName))
                        MoudleNames_Dic.Add(item.ModuleName, item.DisplayModuleName);
                }
            }
            // The sorted dictionary replaces the old one, which raises the change notification for
            // the combo box.
            MoudleNames_Dic = SortModuleName(MoudleNames_Dic, modules);
            // Each source key maps to itself, so the displayed source text is the key.
            EventSrc_Dic = Events_Dic.Keys.ToDictionary(k => k, kv => kv);
            // Defaults are set in dependency order. EventSource comes first because the MoudleName
            // setter reads Events_Dic[EventSource] to fill EventNames_Dic. FirstOrDefault on an
            // empty dictionary gives a null Key.
            EventSource = EventSrc_Dic.FirstOrDefault().Key;
            MoudleName = MoudleNames_Dic.FirstOrDefault().Key;
            // The MoudleName setter has already selected this first event, so this assignment
            // normally changes nothing.
            EventName = EventNames_Dic.FirstOrDefault().Key;

            AlarmLevel = DicAlarmLevel.FirstOrDefault().Key;
            // MoudleName is null only when no module entry exists; otherwise it is a key taken
            // from this same dictionary.
            if (MoudleName != null)
                ModuleText = MoudleNames_Dic[MoudleName];

        }

        /// <summary>
        /// Orders the module entries by ModuleSysInfo.Index, matching entries to host modules by
        /// display name. For example, host modules B (Index 1) and A (Index 2), with entries a:"A",
        /// b:"B", c:"C", give the order b, a, c. Entries with no matching host module are appended
        /// at the end.
        /// </summary>
        private Dictionary<string,string> SortModuleName(Dictionary<string, string> moudleNames_Dic,Dictionary<string, ModuleSysInfo> modules)
        {
            List<ModuleSort> lss = new List<ModuleSort>();
            foreach (var module in modules.Values)
            {
                lss.Add(new ModuleSort(module.Name, module.DisplayName,module.Index));
            }
            // List.Sort compares by Index through ModuleSort.CompareTo. The sort is not stable, so
            // modules with equal indexes have no fixed relative order.
            lss.Sort();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var item in lss)
            {
                foreach (var m in moudleNames_Dic)
                {
                    // Matching uses the display name, not the key; an entry already placed is
                    // skipped, so modules sharing a display name do not add it twice.
                    if(m.Value == item.DisplayName && !result.ContainsKey(m.Key))
                    {
                        result.Add(m.Key, m.Value);
                        break;
                    }
                }
            }
            // Except compares whole key-value pairs and keeps the source order, so only entries
            // not yet placed are appended.
            foreach (var i in moudleNames_Dic.Except(result))
            {
                result.Add(i.Key, i.Value);
            }
            return result;
        }
        #endregion

        #region 克隆对象
        /// <summary>
        /// Copies the name, source, module, event, description and level into a new EventItem. The
        /// new view model's constructor runs LoadModel again, so it rebuilds all the dropdown data.
        /// </summary>
        public object Clone()
        {
            EventItem eventItem = new EventItem();
            eventItem.Name = Name;
            eventItem.EventSource = EventSource;
            eventItem.ModuleName = MoudleName;
            eventItem.EventName = EventName;
            eventItem.Description = Description;
            eventItem.Level = (AlarmLevel)AlarmLevel;
            EventItemViewModel eventItemViewModel = new EventItemViewModel(eventItem);
            return eventItemViewModel;
        }
        #endregion

        #region 保存对象
        /// <summary>
        /// Writes the bound values back into the EventItem held in Model, converting the int level
        /// back to the AlarmLevel enum.
        /// </summary>
        public override void SaveModel()
        {
            EventItem eventItem = Model as EventItem;
            if (eventItem == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                eventItem.Name = Name;
                eventItem.EventFilter = EventFilter;
                eventItem.EventSource = EventSource;
                eventItem.ModuleName = MoudleName;
                eventItem.EventName = EventName;
                eventItem.Level = (AlarmLevel)AlarmLevel;
                eventItem.Description = Description;

            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
        #endregion

        #region 名称
        [CustomDatagridCol(ColumnType.TextBox, "名称", "Name")]
        public override string Name
        {
            get{ return base.Name;}
            // A value is stored only if IsUnique accepts it; an empty or duplicate name leaves the
            // previous name in place without any error.
            set { base.Name =IsUnique(value)? value :base.Name; }
        }
        #endregion

        #region 事件源
        string _eventSource;

        [CustomDatagridCol(ColumnType.ComboBox, "事件源", "EventSource", MinWidth = 120, ComboBoxItemSource = "EventSrc_Dic", ComboBoxTxtDataSource = "SrcText")]
        public string EventSource
        {
            get
            {
                return _eventSource;
            }
            set
            {
                // Changing the source updates SrcText when the key is known, but it does not
                // rebuild the module or event lists.
                if (value != _eventSource)
                {
                    _eventSource = value;
                    OnPropertyChanged("EventSource");
                    if (_eventSource != null && EventSrc_Dic.ContainsKey(_eventSource))
                    {
                        SrcText = EventSrc_Dic[_eventSource];
                    }
                    // ChangeCurrentEventInfo then sets EventArgs to "N/A" or to an empty string.
                    ChangeCurrentEventInfo();
                    IsModify = true;
                }
            }
        }
        string _srcText;
        public string SrcText
        {
            get { return _srcText; }
            set
            {
                if (_srcText != value)
                {
                    _srcText = value;
                    OnPropertyChanged("SrcText");
                }
            }
        }
        #endregion

        #region 事件模块
        string _moudleName;

        [CustomDatagridCol(ColumnType.ComboBox, "事件模组", "MoudleName", MinWidth = 120, ComboBoxItemSource = "MoudleNames_Dic", ComboBoxTxtDataSource = "ModuleText")]
        public string MoudleName
        {
            get
            {
                return _moudleName;
            }
            set
            {
                // A change rebuilds the event-name list for the current source and module,
                // provided the source is known. If EventSource is null or missing from Events_Dic,
                // EventNames_Dic keeps its old contents.
                if (value != _moudleName)
                {
                    _moudleName = value;
                    OnPropertyChanged("MoudleName");
                    IsModify = true;
                    if (_moudleName != null && MoudleNames_Dic.ContainsKey(_moudleName))
                    {
                        ModuleText = MoudleNames_Dic[_moudleName];
                    }

                    if (EventSource != null && Events_Dic.ContainsKey(EventSource))
                    {
                        Dictionary<string, Dictionary<string, string>> _moudleName_dic = Events_Dic[EventSource].NameInfos;
                        if (MoudleName != null)
                        {
                            // NameInfos only holds modules seen for that source, so a module with
                            // no events under the current source gets an empty event list.
                            Dictionary<string, string> _eventName_dic;
                            if (!_moudleName_dic.TryGetValue(MoudleName, out _eventName_dic))
                                _eventName_dic = new Dictionary<string, string>();
                            // The list is ordered by displayed value, and the new dictionary
                            // enumerates in that order for the combo box.
                            EventNames_Dic = _eventName_dic.OrderBy(t => t.Value).ToDictionary(t => t.Key, kv => kv.Value);
                            // This goes through the EventName setter, which resets EventArgs and
                            // EventFilter. The value is null when the module has no events.
                            EventName = EventNames_Dic.FirstOrDefault().Key;
                        }
                    }
                    ChangeCurrentEventInfo();
                }
            }
        }

        string _moduleText;
        public string ModuleText
        {
            get { return _moduleText; }
            set
            {
                if (_moduleText != value)
                {
                    _moduleText = value;
                    OnPropertyChanged("ModuleText");
                }
            }
        }

        #endregion

        #region 事件名
        string _eventName;
        [CustomDatagridCol(ColumnType.ComboBox, "事件名", "EventName", MinWidth = 120, ComboBoxItemSource = "EventNames_Dic", ComboBoxTxtDataSource = "EventText")]
        public string EventName
        {
            get
            {
                return _eventName;
            }
            set
            {
                // Any change of event discards the current filter. ChangeCurrentEventInfo then
                // sets EventArgs to "N/A" when the new event has no filter type, and to an empty
                // string otherwise.
                if (value != _eventName)
                {
                    _eventName = value;
                    if (_eventName != null && EventNames_Dic.ContainsKey(_eventName))
                    {
                        EventText = EventNames_Dic[_eventName];
                    }
                    OnPropertyChanged("EventName");
                    IsModify = true;
                    if (_eventName != null && EventNames_Dic.ContainsKey(_eventName))
                    {
                        EventText = EventNames_Dic[_eventName];
                    }
                    EventArgs = string.Empty;
                    EventFilter = null;
                    ChangeCurrentEventInfo();
                }
            }
        }

        string _eventText;
        public string EventText
        {
            get { return _eventText; }
            set
            {
                if (_eventText != value)
                {
                    _eventText = value;
                    OnPropertyChanged("EventText");
                }
            }
        }

        #endregion

        #region 事件
        public EventArgsConverter EventArgsConverter { get; set; }

        /// <summary>
        /// The parameter column is a text dialog with choose and delete buttons; its read-only
        /// state comes from ReadOnly.
        /// </summary>
        [CustomDatagridCol(ColumnType.TextDialog, "参数", "EventArgs", DataGridColTextDialogEditable = true, ChooseButtonCommand = "AddArgCommand", IsReadOnlySource = "ReadOnly", DeleteButtonCommand = "DeletArgCommand", MinWidth = 300)]
        public string EventArgs
        {
            get
            {
                return _eventArgs;
            }
            set
            {
                if (value != _eventArgs)
                {
                    _eventArgs = value;
                    OnPropertyChanged("EventArgs");
                    IsModify = true;
                }
            }
        }

        string _eventArgs;
        /// <summary>
        /// Holds the event info that matches the current module and event names, set by
        /// ChangeCurrentEventInfo. A null value means there are no editable arguments.
        /// </summary>
        IEventInfo _currentEventInfo;
        #endregion


        /// <summary>
        /// Maps each AlarmLevel value, as an int, to its name for the level combo box.
        /// </summary>
        public Dictionary<int,string> DicAlarmLevel { get => _DicAlarmLevel; set { if (value != _DicAlarmLevel) { _DicAlarmLevel = value; OnPropertyChanged("DicAlarmLevel"); } } }

        string _AlarmLevelText;
        public string AlarmLevelText
        {
            get { return _AlarmLevelText; }
            set { if (value != _AlarmLevelText) { _AlarmLevelText = value; OnPropertyChanged("AlarmLevelText"); } }
        }

        [CustomDatagridCol(ColumnType.ComboBox, "级别", "AlarmLevel", MinWidth = 90,
            ComboBoxItemSource = "DicAlarmLevel", ComboBoxTxtDataSource = "AlarmLevelText")]
        public int AlarmLevel
        {
            get
            {
                return _AlarmLevel;
            }
            set
            {
                if (value != _AlarmLevel)
                {
                    _AlarmLevel = value;
                    // The shown text is the enum name of the new value; an int that no enum member
                    // defines shows as the number.
                    AlarmLevelText = ((AlarmLevel)value).ToString();
                    IsModify = true;
                    OnPropertyChanged("AlarmLevel");
                    IsModify = true;
                }
            }
        }
        int _AlarmLevel;
        #region 描述
        string _description;

        [CustomDatagridCol(ColumnType.TextBox, "描述", "Description", MinWidth = 150)]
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
        #endregion

        #region 参数添加
        /// <summary>
        /// FilterDevType chooses the editor. "Common" opens the built-in dialog. Any other value is
        /// split on commas, and its first two parts go to CreateInstanceHelper.CreateInstance to
        /// create an IEventViewHelper. The filter that helper returns replaces the current one only
        /// when it is not null.
        /// </summary>
        private object AddArgs(params object[] paremeters)
        {
            if (_currentEventInfo == null 
                || string.IsNullOrEmpty( _currentEventInfo.FilterDevType))
                    return null;
            if (_currentEventInfo.FilterDevType == "Common")
                OpenCommonView();
            else
            {
                var arrType = _currentEventInfo.FilterDevType.Split(',');
                var win = CreateInstanceHelper.CreateInstance<IEventViewHelper>(arrType[0], arrType[1]);
                if (win != null)
                {
                    var newEventFilter = win.OpenEventArgsView(this.EventFilter);
                    if (newEventFilter != null)
                    {
                        this.EventFilter = newEventFilter;
                        this.EventArgs = newEventFilter.GetFilterDisplay();
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Works only when there is argument text to clear. The filter is then replaced with an
        /// empty EventArgsFilter, not with null.
        /// </summary>
        private object ClearArgs(params object[] paremeters)
        {
            if (!string.IsNullOrEmpty(EventArgs))
            {
                EventArgs = string.Empty;
                EventFilter = new EventArgsFilter();
            }
            return null;
        }
        #endregion

        #region 判断是否唯一
        /// <summary>
        /// An empty name is rejected. With no EventItemsViewModel parent, any non-empty name is
        /// accepted. Otherwise every child row is checked, this one included, so assigning the
        /// current name again returns false and leaves the name unchanged.
        /// </summary>
        private bool IsUnique(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            EventItemsViewModel parent = Parent as EventItemsViewModel;
            if (parent == null) return true;
            foreach(var item in parent.ChildViewModels)
            {
                EventItemViewModel eventItem = item as EventItemViewModel;
                if (eventItem.Name == value) return false;
            }
            return true;
        }
        #endregion


        #region 改变当前事件信息
        /// <summary>
        /// Returns early when there are no event infos, leaving _currentEventInfo null and
        /// EventArgs untouched. Otherwise it takes the first info whose module and event names
        /// match; the source is not compared.
        /// </summary>
        private void ChangeCurrentEventInfo()
        {
            _currentEventInfo = null;
            if (_eventInfos == null || _eventInfos.Count <= 0)
                return;
            foreach (var eInfo in _eventInfos)
            {
                if (eInfo.ModuleName == MoudleName
                    && eInfo.EventName == EventName)
                {
                    _currentEventInfo = eInfo;
                    break;
                }
            }
            if (_currentEventInfo == null
                || string.IsNullOrEmpty(_currentEventInfo.FilterDevType))
            {
                // "N/A" marks an event that has no argument editor, and AddArgs then does nothing.
                EventArgs = "N/A";
                return;
            }

            EventArgs = "";
        }

        #endregion

        #region AlarmArgsEditer
        /// <summary>
        /// Runs only for the "Common" filter type. It shows a modal dialog seeded with the current
        /// argument text. On OK (ShowWindow returns true), EventArgs takes the dialog's text. The
        /// filter is rebuilt from the selected full paths only when FilterType is also "Common";
        /// otherwise the filter is kept.
        /// </summary>
        private void OpenCommonView()
        {
            if (_currentEventInfo == null) return;
            if (string.IsNullOrEmpty(_currentEventInfo.FilterDevType)
                || _currentEventInfo.FilterDevType != "Common") return;


            SelectEventArgsViewModel selectEvtVM = new SelectEventArgsViewModel(EventArgs, _currentEventInfo);
            SelectEventArgsView selectEvtView = new SelectEventArgsView(selectEvtVM);
            var win = new AutoPopFrm { ContentSource = selectEvtView };
            var argsWin = win.CreateWindowSetting("事件参数");
            var ret = ScadaWindowManager.ShowWindow(argsWin);
            if (ret == true)
            {
                this.EventArgs = selectEvtVM.EventArgs;
                if (_currentEventInfo.FilterType == "Common")
                {
                    var fullPaths = selectEvtVM.SelectedFullPaths;
                    this.EventFilter = new EventArgsFilter { Args = fullPaths };
                }
            }
        }
        #endregion
    }
}
