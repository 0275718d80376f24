/*
 * Edits the module and alarm-level filter of one NotificationRuleViewModel. LoadModel fills Levels
 * with every AlarmLevel value and Modules with module display names, then preloads ChildModules
 * and ChildLevels with the rule's current selections; SaveModel writes the selections back. The
 * rule stores module names while the lists show display names, so both directions go through
 * GetModuleDic. GetModuleDic maps display name to module name, built from the event bus's event
 * infos and the server host's module infos. GetModuleDisplay reuses the same map to turn stored
 * module names into a summary string.
 */
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.EventBus;
using ZALVIRIO.SCADA.EventBus.Interface;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class NotificationFilterViewModel : UIModel
    {

        #region Type

        /// <summary>
        /// The rule being filtered; it is read in LoadModel and overwritten in SaveModel.
        /// </summary>
        private NotificationRuleViewModel _ruleViewModel;

        private List<string> _modules;
        public List<string> Modules
        {
            get { return _modules ?? (_modules = new List<string>()); }
            set
            {
                _modules = value;
                OnPropertyChanged("Modules");
            }
        }

        private List<AlarmLevel> _levels;
        public List<AlarmLevel> Levels
        {
            get { return _levels ?? (_levels = new List<AlarmLevel>()); }
            set
            {
                _levels = value;
                OnPropertyChanged("Levels");
            }
        }

        /// <summary>
        /// Selected subset of Levels, copied from and back to the rule's Levels.
        /// </summary>
        private ObservableCollection<AlarmLevel> _childLevels;
        public ObservableCollection<AlarmLevel> ChildLevels
        {
            get { return _childLevels ?? (_childLevels = new ObservableCollection<AlarmLevel>()); }
            set
            {
                _childLevels = value;
                OnPropertyChanged("ChildLevels");
            }
        }

        /// <summary>
        /// Selected subset of Modules. It holds display names, not the module names the rule
        /// stores.
        /// </summary>
        private ObservableCollection<string> _childModules;
        public ObservableCollection<string> ChildModules
        {
            get
            {
                return _childModules ?? (_childModules = new ObservableCollection<string>());
            }
            set
            {
                _childModules = value;
                OnPropertyChanged("ChildModules");
            }
        }
      

        #endregion
        public NotificationFilterViewModel(NotificationRuleViewModel ruleViewModel)
        {
            _ruleViewModel = ruleViewModel;
            LoadModel();
        }

        /// <summary>
        /// Appends to the lists without clearing them, so it is meant to run once, from the
        /// constructor.
        /// </summary>
        public void LoadModel()
        {
            foreach (AlarmLevel level in Enum.GetValues(typeof(AlarmLevel)))
            {
                Levels.Add(level);
            }
            var moudleNames_Dic = GetModuleDic();
            foreach (var item in moudleNames_Dic)
            {
                Modules.Add(item.Key);
                // A display name is preselected when the rule's Modules contains the module name
                // it maps to.
                if (_ruleViewModel.Modules.Contains(item.Value))
                {
                    ChildModules.Add(item.Key);
                }
            }
            foreach (var item in _ruleViewModel.Levels)
            {
                ChildLevels.Add(item);
            }
        }

        public void SaveModel()
        {
            // The rule's modules are rebuilt from scratch. Each selected display name must still
            // be a key of a fresh GetModuleDic, or the indexer throws KeyNotFoundException.
            _ruleViewModel.Modules.Clear();
            Dictionary<string, string> modulesDiction = GetModuleDic();
            foreach (var module in ChildModules)
            {
                _ruleViewModel.Modules.Add(modulesDiction[module]);
            }
            // ToList copies, so later edits to ChildLevels do not reach the rule until the next
            // SaveModel.
            _ruleViewModel.Levels = ChildLevels.ToList();
        }

        public static Dictionary<string, string> GetModuleDic()
        {
            Dictionary<string, string> moudleNames_Dic_Test = new Dictionary<string, string>();

            List<IEventInfo> infomations = ServerHostManager.GetServerHost().Project.EventManager.EventBus.GetEventInfos();
            var modules = ServerHostManager.GetModuleSysInfos();

            foreach (var item in infomations)
            {
                // Matches by substring: the first module-info key containing the event's
                // ModuleName is taken. For example, a key "AlarmServer" matches ModuleName
                // "Alarm".
                string index = modules.Keys.Where(t => t.Contains(item.ModuleName)).FirstOrDefault();
                if (index != null && modules.ContainsKey(index))
                {
                    string displayName = modules[index].DisplayName;
                    // Each module name is mapped once; repeated events from the same module are
                    // skipped.
                    if (!moudleNames_Dic_Test.ContainsValue(item.ModuleName))
                    {
                        moudleNames_Dic_Test.Add(displayName, item.ModuleName);
                    }
                 }
                 else if (!string.IsNullOrEmpty(item.DisplayModuleName) && !moudleNames_Dic_Test.ContainsKey(item.DisplayModuleName))
                 {
                    // A module with no matching module info falls back to the event's own
                    // DisplayModuleName. It is skipped when that name is empty or already used as
                    // a key.
                    moudleNames_Dic_Test.Add(item.DisplayModuleName, item.ModuleName);
                 }
                
            }

            return SortModuleName(moudleNames_Dic_Test, modules);
        }
        /// <summary>
        /// Builds a ModuleSort for every module info and sorts them with ModuleSort's own
        /// comparison, then inserts the matching display-name entries in that order. Entries whose
        /// display name matches no module info are appended afterwards.
        /// </summary>
        private static Dictionary<string, string> SortModuleName(Dictionary<string, string> moudleNames_Dic, Dictionary<string, ModuleSysInfo> modules)
        {
            List<ModuleSort> sortModules = new List<ModuleSort>();
            foreach (var item in modules.Values)
            {
                sortModules.Add(new ModuleSort(item.Name, item.DisplayName, item.Index));
            }
            sortModules.Sort();
            Dictionary<string, string> dicTemp = new Dictionary<string, string>();
            foreach (var item in sortModules)
            {
                foreach (KeyValuePair<string, string> moduleName in moudleNames_Dic)
                {
                    if (moduleName.Key == item.DisplayName)
                    {
                        dicTemp.Add(moduleName.Key, moduleName.Value);
                        break;
                    }

                }
            }
            // Except leaves only the pairs not yet inserted by the sorted pass.
            foreach (var item in moudleNames_Dic.Except(dicTemp))
            {
                dicTemp.Add(item.Key, item.Value);
            }

            return dicTemp;

        }
        /// <summary>
        /// Returns the display names of the given module names, joined by ";" in GetModuleDic
        /// order; names missing from the map are dropped. Example: map {"Alarm":"AlmMod",
        /// "Data":"DataMod"} and modules ["DataMod","X"] give "Data".
        /// </summary>
        internal static string GetModuleDisplay(List<string> modules)
        {

            // An empty list returns early without querying the server host.
            if (modules.Count <= 0) return string.Empty;
            Dictionary<string, string> modulesDic = GetModuleDic();

            List<string> msgModules = new List<string>();

            foreach (var item in modulesDic)
            {
                if (modules.Contains(item.Value))
                {
                    msgModules.Add(item.Key);
                }
            }
            return string.Join(";", msgModules);
        }

    }
}
