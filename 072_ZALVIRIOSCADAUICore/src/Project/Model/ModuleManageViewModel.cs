/*
 * Builds the module selection lists for one project. LoadModel reads the project's installed
 * modules and the system and custom plug-in catalogs. InitSource merges them into a name map and
 * an ordered working list. ReSort then splits that list into installed project modules and
 * remaining system modules. While merging, a project module whose stored position differs from the
 * computed order is deleted from the project and added back at a new position. Each list has
 * select-all and invert toggles that exclude each other and change Checked on eligible items.
 */
using ZALVIRIO.SCADA.Common.PlugIn;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Helper;
using InstallationHelper = ZALVIRIO.SCADA.Helper.InstallationHelper;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.UICore.Project.Model
{
    public class ModuleManageViewModel : BaseViewModel
    {
        private ObservableCollection<ModuleInformation> _proModuleCollection = new ObservableCollection<ModuleInformation>();
        private ObservableCollection<ModuleInformation> _sysModuleCollection = new ObservableCollection<ModuleInformation>();
        /// <summary>
        /// Lookup of every module seen, keyed by name. The first entry for a name wins, so a custom
        /// plug-in that shares a system plug-in's name is dropped.
        /// </summary>
        private Dictionary<string, ModuleInformation> _modulesNameMap = new Dictionary<string, ModuleInformation>();
        /// <summary>
        /// Names of the modules installed in the project. Membership decides which list ReSort puts
        /// a module in, and which modules GetRelativeIndex counts.
        /// </summary>
        internal List<string> ProModuleNames = new List<string>();
        /// <summary>
        /// Working order built by AddToMap and by the unsupported-module inserts. ReSort orders it
        /// by Index, and because OrderBy is stable, this order only survives among equal Index
        /// values.
        /// </summary>
        private List<ModuleInformation> _modulesSort = new List<ModuleInformation>();

        public ModuleManageViewModel(string projectPath)
        {
            ProjectPath = projectPath;
        }

        public string ProjectPath { get; set; }

        private bool _selectSysModule;

        /// <summary>
        /// Setting true clears the invert flag and checks every eligible system module. The check
        /// runs on each true assignment, even when the flag is already true. Setting false leaves
        /// item checks untouched.
        /// </summary>
        public bool SelectAllSysModule
        {
            get { return _selectSysModule; }
            set
            {
                if (_selectSysModule != value)
                {
                    _selectSysModule = value;
                }
                if (_selectSysModule)
                {
                    InvertSelectSysModule = false;
                    SelectAllItem(SysModuleCollection);
                }
                OnPropertyChanged(nameof(SelectAllSysModule));
            }
        }

        private bool _selectProModule;

        public bool SelectAllProModule
        {
            get { return _selectProModule; }
            set
            {
                if (_selectProModule != value)
                {
                    _selectProModule = value;
                }
                if (_selectProModule)
                {
                    InvertSelectProModule = false;
                    SelectAllItem(ProModuleCollection);
                }
                OnPropertyChanged(nameof(SelectAllProModule));
            }
        }

        private bool _invertSelectProModule;

        /// <summary>
        /// Setting true turns off select-all and toggles Checked on eligible project modules.
        /// Because the toggle runs on every true assignment, setting true twice restores the
        /// original checks.
        /// </summary>
        public bool InvertSelectProModule
        {
            get { return _invertSelectProModule; }
            set
            {
                if (_invertSelectProModule != value)
                {
                    _invertSelectProModule = value;
                }
                if (_invertSelectProModule)
                {
                    SelectAllProModule = false;
                    InvertSelection(ProModuleCollection);
                }
                OnPropertyChanged(nameof(InvertSelectProModule));
            }
        }

        /// <summary>
        /// Backs InvertSelectSysModule.
        /// </summary>
        private bool _invertSelection;

        public bool InvertSelectSysModule
        {
            get { return _invertSelection; }
            set
            {
                if (_invertSelection != value)
                {
                    _invertSelection = value;
                }
                if (_invertSelection)
                {
                    SelectAllSysModule = false;
                    InvertSelection(SysModuleCollection);
                }
                OnPropertyChanged(nameof(InvertSelectSysModule));
            }
        }

        /// <summary>
        /// Unlike the flag properties, the collection setters notify only when a different instance
        /// is assigned.
        /// </summary>
        public ObservableCollection<ModuleInformation> ProModuleCollection
        {
            get { return _proModuleCollection;}
            set
            {
                if (_proModuleCollection != value)
                {
                    _proModuleCollection = value;
                    OnPropertyChanged(nameof(ProModuleCollection));
                }
            }
        }

        public ObservableCollection<ModuleInformation> SysModuleCollection
        {
            get { return _sysModuleCollection; }
            set
            {
                if (_sysModuleCollection != value)
                {
                    _sysModuleCollection = value;
                    OnPropertyChanged(nameof(SysModuleCollection));
                }
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        public override void LoadModel()
        {
            // Without a project path nothing is read, and both lists keep their current content.
            if (string.IsNullOrEmpty(ProjectPath))
                return;
            //项目模块列表
            var projectModules = InstallationHelper.Installation.GetProjectModulesInfo(ProjectPath);
            //系统高级模块
            var sysModulesInfo = ProjectInfo.GetSystemPlugIns();
            //自定义模块
            var cusModulesInfo = ProjectInfo.GetCustomPlugIns();

            InitSource(projectModules, sysModulesInfo, cusModulesInfo);
        }
        /// <summary>
        /// 保存数据
        /// </summary>
        public override void SaveModel()
        {
        }

        /// <summary>
        /// 初始化模块数据
        /// </summary>
        private void InitSource(List<ModuleInfo> projectModules, List<ModuleSysInfo> sysModules, List<ModuleSysInfo> cusModules)
        {
            // Project membership is captured first. Every module built from the catalogs is later
            // sorted into a list by this name set.
            ProModuleNames = projectModules.Select(m => m.Name).ToList();

            // System plug-ins go in before custom ones. This lets a custom plug-in whose
            // dependency names a system module be placed after it, and on a duplicate name the
            // system entry is kept.
            InitModule(sysModules, false);

            InitModule(cusModules, true);
            //排序
            if (projectModules.Count > 0)
            {
                for (var i = 0; i < projectModules.Count; i++)
                {
                    var module = projectModules[i];
                    if (_modulesNameMap.ContainsKey(module.Name))
                    {
                        //自定义模块删除编辑
                        var index = GetRelativeIndex(module.Name);
                        if (!i.Equals(index))
                        {
                            // The module is re-added only when the delete call reports success.
                            if (InstallationHelper.Installation.DelecteProjectModules(ProjectPath, module.Name))
                            {
                                InstallationHelper
                                    .Installation.AddProModule(ProjectPath, new Dictionary<int, string> { { index + 1, module.Name } });
                            }
                        }
                    }
                    else
                    {
                        // A project module found in neither catalog gets a disabled, unsupported
                        // entry with Index 0 and a label suffix.
                        var m = new ModuleInformation(module.Name, 0, false)
                        {
                            IsEnable = false ,IsSupport = false,DisplayName = module.Name + @"(系统不支持)"
                        };
                        _modulesNameMap.Add(module.Name, m);
                        if (i == 0)
                        {
                            _modulesSort.Insert(0, m);
                        }
                        else
                        {
                            // The previous project module is always in the map at this point,
                            // either from the catalogs or from the prior iteration, so the new
                            // entry lands directly after it.
                            _modulesSort.Insert(_modulesSort.IndexOf(_modulesNameMap[projectModules[i - 1].Name]) + 1, m);
                        }
                    }
                }
            }
            //模块先后顺序
            ReSort();
        }

        /// <summary>
        /// Rebuilds both bound collections from scratch in ascending Index order. A module goes to
        /// the project list if its name is installed, otherwise to the system list.
        /// </summary>
        internal void ReSort()
        {
            ProModuleCollection.Clear();
            SysModuleCollection.Clear();
            foreach (var item in _modulesSort.OrderBy(m => m.Index).ToList())
            {
                if (ProModuleNames.Contains(item.Name))
                {
                    ProModuleCollection.Add(item);
                }
                else
                {
                    SysModuleCollection.Add(item);
                }
            }
        }

        /// <summary>
        /// 获取自定义模块的序号
        /// </summary>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        internal int GetRelativeIndex(string moduleName)
        {
            // Counts project modules that appear before moduleName in _modulesSort. If the name is
            // absent, every project module in the list is counted.
            var max = 0;
            foreach (var module in _modulesSort)
            {
                if (module.Name == moduleName) break;
                if (ProModuleNames.Contains(module.Name))
                {
                    max++;
                }
            }
            return max;
        }

        /// <summary>
        /// 初始化module
        /// </summary>
        /// <param name="modules"></param>
        /// <param name="isCustomModule"></param>
        private void InitModule(List<ModuleSysInfo> modules, bool isCustomModule)
        {
            foreach (var moduleInfo in modules)
            {
                var module = new ModuleInformation(moduleInfo.Name, moduleInfo.Index, isCustomModule);
                // These two modules are disabled here and skipped by both selection helpers, so
                // they cannot be toggled.
                if (module.Name == @"TagServer" || module.Name == @"PermissionServer")
                {
                    module.IsEnable = false;
                }
                if (!_modulesNameMap.ContainsKey(module.Name))
                {
                    _modulesNameMap.Add(module.Name, module);
                    AddToMap(module, moduleInfo.DependencyModules);
                }
            }
        }

        /// <summary>
        /// Non-custom modules, and custom modules without dependency text, are appended. A custom
        /// module whose dependency is "null" goes to the front. Otherwise the text before the first
        /// '.' names a module, and the new one goes right after it if known, else at the end.
        /// Example: "Base.X" with Base at position 2 inserts at 3.
        /// </summary>
        private void AddToMap(ModuleInformation module, string dependencyModules)
        {
            if (module.IsCutomModule && !string.IsNullOrEmpty(dependencyModules))
            {
                if (dependencyModules == "null")
                {
                    _modulesSort.Insert(0, module);
                    return;
                }
                var moduleName = dependencyModules.Split('.')[0];
                if (_modulesNameMap.ContainsKey(moduleName))
                {
                    // Every map entry was also placed in _modulesSort, so IndexOf finds the
                    // dependency.
                    var index = _modulesSort.IndexOf(_modulesNameMap[moduleName]);
                    _modulesSort.Insert(index + 1, module);
                    return;
                }
                _modulesSort.Add(module);
                return;

            }
            _modulesSort.Add(module);
        }

        /// <summary>
        /// 批量选择
        /// </summary>
        /// <param name="collection"></param>
        private void SelectAllItem(ObservableCollection<ModuleInformation> collection)
        {
            foreach (var item in collection)
            {
                // Items that are already checked, unsupported, or one of the two fixed modules are
                // skipped.
                if (item.Checked == false && item.IsSupport && item.Name != @"TagServer" && item.Name != @"PermissionServer")
                {
                    item.Checked = true;
                }
            }
        }

        private void InvertSelection(ObservableCollection<ModuleInformation> collection)
        {
            foreach (var item in collection)
            {
                // Unsupported items and the two fixed modules keep their current check state.
                if (item.IsSupport && item.Name != @"TagServer" && item.Name != @"PermissionServer")
                {
                    var isChecked = item.Checked;
                    item.Checked = !isChecked;
                }
            }
        }
    }
}
