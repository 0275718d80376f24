/*
 * Backs the MES device picker dialog. The constructor collects the MesUrlResource objects exposed
 * by the project's resource command and selects the first one. That selection fills the grid
 * either from the caller's cached device lists or from a query to the resource's MES server URL.
 * Typing in the search box arms a two-second timer whose callback raises DataGridChange once per
 * new text, and Serche narrows the loaded MesDevices by name, code or model before rebuilding
 * ChildViewModels. The caller reads SelectedResource, SelectedRow and MesDevices after the dialog
 * closes.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.MesResource;
using ZALVIRIO.SCADA.Resource.System;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel.SelectMesDevice
{
    public class SelectMesDevicesViewModel : CustomDataGridViewModel
    {
        public int SelectResource { get; set; }

        /// <summary>
        /// Taken from the server host when the view model is built; InitResource reads its command
        /// table.
        /// </summary>
        private readonly IProject _project = ServerHostManager.GetServerHost().Project;

        /// <summary>
        /// Created on the first real search text and reused for every later change.
        /// </summary>
        public Timer FilterTimer;

        /// <summary>
        /// Holds the last search-event task so a new one is not started while it is still running.
        /// </summary>
        public Task FilterTask;

        private List<MesUrlResource> _mesResources = new List<MesUrlResource>();

        private MesUrlResource _selectedResource;

        /// <summary>
        /// Device lists keyed by resource name, shared with the caller; this class reads it but
        /// does not write to it.
        /// </summary>
        private Dictionary<string, List<MesDevice>> _devicess_Dic;

        /// <summary>
        /// The resource chosen when the picker was last used; only for that same resource may
        /// cached devices be shown without a new query.
        /// </summary>
        private MesUrlResource _selectedMesResource;

        public List<string> SelectedFullPaths { get; set; } = new List<string>();

        protected override bool IsModelMap { get; set; }

        /// <summary>
        /// 初始显示的文本
        /// </summary>
        public const string DefaultSearchName = "搜索...";

        private string _searchName = DefaultSearchName;

        public string SearchName
        {
            get { return _searchName; }
            set
            {
                if (value != _searchName)
                {
                    _searchName = value;
                    // Raises no PropertyChanged; every new text goes to the debounce logic
                    // instead.
                    SearchBarFilter(value);
                }
            }
        }

        /// <summary>
        /// 存放Mes资源
        /// </summary>
        public List<MesUrlResource> MesResources
        {
            get { return _mesResources; }
            set
            {
                if (value != _mesResources)
                {
                    _mesResources = value;
                    OnPropertyChanged("MesResources");
                }
            }
        }

        /// <summary>
        /// 选中某一资源
        /// </summary>
        public MesUrlResource SelectedResource
        {
            get
            {
                return _selectedResource;
            }
            set
            {
                if (_selectedResource != value)
                {
                    _selectedResource = value;
                    // Every selection change reloads the grid immediately without manual refresh,
                    // so the cache rule in GetMesDeviceData applies.
                    GetMesDeviceData();
                }
            }
        }

        /// <summary>
        /// 存放mes设备列表
        /// </summary>
        public List<MesDevice> MesDevices { get; set; }

        public string EventArgs { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SelectMesDevicesViewModel(MesUrlResource selectedMesResource, Dictionary<string, List<MesDevice>> devicess_Dic)
        {
            HiddenToolPanel = true;
            _devicess_Dic = devicess_Dic;
            _selectedMesResource = selectedMesResource;
            // EventArgs is still unset here, so this call leaves SelectedFullPaths as its empty
            // default.
            LoadModel();
            InitResource();
            // Applies the cached list for the previously chosen resource again once resources are
            // loaded.
            ShowMesDevice();
        }

        private void ShowMesDevice()
        {
            // Requires a non-empty cache and that the selected resource is the one chosen last
            // time and has a server URL; in any other case the grid stays as GetMesDeviceData left
            // it.
            if (MesResources != null && MesResources.Any() && SelectedResource != null && !string.IsNullOrEmpty(SelectedResource.Name) && _devicess_Dic.Count > 0 && _selectedMesResource != null && _selectedMesResource == SelectedResource && !string.IsNullOrEmpty(_selectedMesResource.MesServerUrl))
            {
                if (_devicess_Dic.ContainsKey(_selectedMesResource.Name))
                {
                    MesDevices = _devicess_Dic[_selectedMesResource.Name];
                }
                // If the cache has no entry for that name, the list already loaded by
                // GetMesDeviceData is shown again.
                RefreshDataGrid(MesDevices);
            }
        }

        private void InitResource()
        {
            try
            {
                //通过反射获取所有Mes资源
                _project.Commands.TryGetValue("ResourceCommand", out IBaseCommand _controlCommand);
                var resourceCommand = _controlCommand;
                // The method is found by name on the command's runtime type; a missing command
                // leaves _controlCommand null and GetType throws, ending in the catch below.
                var GetMesResource = resourceCommand.GetType().GetMethod("GetMesResource");
                // A result that is not a List<IBaseObject> becomes null, and the foreach then
                // throws into the catch.
                var MesUrlResources = GetMesResource.Invoke(resourceCommand, null) as List<IBaseObject>;
                foreach (var iobj in MesUrlResources)
                {
                    var MesResource = iobj as MesUrlResource;
                    if (MesResource != null)
                    {
                        MesResources.Add(MesResource);
                    }
                }
                // Setting the first resource triggers GetMesDeviceData; with no resources it stays
                // null and the grid stays empty.
                SelectedResource = MesResources.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.Error("获取资源信息失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 获取选中资源的Mes设备数据并刷新列表
        /// </summary>
        public void GetMesDeviceData(bool manualRefresh = false)
        {
            try
            {
                if (SelectedResource is null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(SelectedResource.MesServerUrl))
                {
                    // A resource without a server URL empties the list and grid rather than
                    // keeping rows from the previous resource.
                    MesDevices = null;
                    ChildViewModels.Clear();
                    return;
                }
                MesResource mesResource = new MesResource(SelectedResource.MesServerUrl);
                // Example: reopening the picker on the same resource reads the cached list for its
                // name; a different resource, a cache miss, or manualRefresh set to true queries
                // the server.
                if (_selectedMesResource != null && SelectedResource != null && _selectedMesResource == SelectedResource && !string.IsNullOrEmpty(_selectedMesResource.MesServerUrl) && !manualRefresh)
                {
                    if (_devicess_Dic.ContainsKey(_selectedMesResource.Name))
                    {
                        MesDevices = _devicess_Dic[_selectedMesResource.Name];
                    }
                    else
                    {
                        MesDevices = mesResource.GetMesDevices();
                    }
                }
                else
                {
                    MesDevices = mesResource.GetMesDevices();
                }

                RefreshDataGrid(MesDevices);

            }
            catch (Exception ex)
            {
                // Query errors are logged, and the list and grid are cleared.
                Logger.Error("获取Mes设备出错:" + ex.Message);
                MesDevices = null;
                ChildViewModels.Clear();
            }

        }

        private void RefreshDataGrid(List<MesDevice> mesDevices)
        {
            // Clearing first means null or empty input leaves an empty grid.
            ChildViewModels.Clear();
            List<SelectMesDeviceViewModel> selectMesDevices = new List<SelectMesDeviceViewModel>();
            if (mesDevices == null || !mesDevices.Any()) return;
            foreach (var mesDevice in mesDevices)
            {
                SelectMesDeviceViewModel mesDeviceViewModel = new SelectMesDeviceViewModel(this)
                {
                    DeviceName = mesDevice.Name,
                    Code = mesDevice.Code,
                    EquipModelCode =mesDevice.EquipModelCode
                };
                selectMesDevices.Add(mesDeviceViewModel);
                ChildViewModels.Add(mesDeviceViewModel);
            }

            
        }

        /// <summary>
        /// 监听搜索框文字变化进行搜索
        /// </summary>
        private void SearchBarFilter(string value)
        {
            // The empty box and the placeholder text never start a search.
            if (string.IsNullOrEmpty(value) || value == DefaultSearchName)
            {
                return;
            }

            if (FilterTimer == null)
            {
                FilterTimer = new Timer(StartSearchBar, null, 2000, 2000);
            }
            // Each change pushes the first tick back to two seconds from now, so typing 'p', 'pu',
            // 'pump' within two seconds searches once, for 'pump', two seconds after the last key;
            // later ticks every two seconds find the same text and return early.
            FilterTimer.Change(2000, 2000);
        }

        /// <summary>
        /// 获取搜索框文本
        /// </summary>
        private void StartSearchBar(object state)
        {
            // Runs on a thread-pool thread from the timer, not on the UI thread.
            string currentSearchName = this.SearchName;
            if (currentSearchName == FilerCacheString)
            {
                return;
            }
            // If the previous event is still running, this tick is skipped without caching the
            // text, so the next tick retries it.
            if (FilterTask != null && !FilterTask.IsCompleted)
            {
                return;
            }
            FilerCacheString = currentSearchName;
            FilterTask = new Task(() =>
            {
                // The event's sender is the current search string rather than this view model.
                DataGridChange?.Invoke(this.SearchName, new EventArgs());
            });
            FilterTask.Start();
        }


        /// <summary>
        /// 事件, 当搜索框内容发生改变时 触发此事件
        /// </summary>
        public event EventHandler DataGridChange;

        public string FilerCacheString { get; set; }

        /// <summary>
        /// 根据搜索框的文本筛选Mes设备，并刷新列表
        /// </summary>
        public void Serche()
        {
            try
            {
                // Case-insensitive substring match on name, code or model code; a null MesDevices
                // list or a null field in any device throws into the catch, leaving the grid as it
                // was.
                var serchedList = MesDevices.Where(m => m.Name.ToLower().Contains(SearchName.ToLower()) || m.Code.ToLower().Contains(SearchName.ToLower()) || m.EquipModelCode.ToLower().Contains(SearchName.ToLower())).ToList();
                RefreshDataGrid(serchedList);
            }
            catch (Exception ex)
            {
                Logger.Error("搜索出错:" + ex.Message);
            }
        }


        /// <summary>
        /// 对ViewModel分类处理 获得模型
        /// </summary>
        private void HandleViewModel(BaseViewModel viewModel)
        {
            BaseObject model = viewModel.Model as BaseObject;
            if (model is null)
            {
                return;
            }

            string description = string.Empty;
            try
            {
                // Description is read through dynamic so view models without that property fall
                // back to an empty string.
                description = ((dynamic)viewModel).Description;
            }
            catch (Exception)
            {
            }

            HandleModel(model, viewModel.Name, viewModel.FullName, description);
        }

        /// <summary>
        /// 实现对Model的处理
        /// </summary>
        private void HandleModel(BaseObject model, string name, string fullName, string description)
        {
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        public override void LoadModel()
        {
            if (!string.IsNullOrEmpty(this.EventArgs))
            {
                // Paths are stored as one ';'-separated string; SaveModel joins them the same way.
                var eventArgs = this.EventArgs.Split(';');
                SelectedFullPaths = eventArgs?.ToList();
            }
        }

        /// <summary>
        /// 保存配置
        /// </summary>
        public override void SaveModel()
        {
            this.EventArgs = string.Empty;
            if (SelectedFullPaths != null && SelectedFullPaths.Count >= 0)
            {
                // A null list leaves EventArgs empty.
                this.EventArgs = string.Join(";", SelectedFullPaths);
            }
        }
    }
}
