/*
 * Drives the organisation, workshop and resource pickers that narrow the device-link grid, using a
 * MES command object built from the server. Choosing an organisation loads its workshops, and
 * choosing a workshop loads its resources. Choosing a resource saves the grid, then shows the
 * devices fetched for that organisation and resource with their stored local ids filled in. The
 * full stored link map comes from the server settings and is written back on SaveModel. Workshop,
 * resource and device queries fall back to an empty result on failure, and organisation loading
 * logs a warning and keeps its previous list.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.ElectronToolKit;
using ZALVIRIO.SCADA.ElectronToolKit.Model;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.ElectronToolKitView.ViewModel
{
    public class DeviceInfoViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        private ElectronToolKitServer _electronToolKitServer;
        private List<OrgInfo> _orgInfos = new List<OrgInfo>();
        private OrgInfo _orgInfo;
        /// <summary>
        /// Created only when a MES URL is set; while it is null, each query throws inside its try
        /// block and the caller gets its fallback.
        /// </summary>
        private ElectronToolKitCommand command;
        private List<ScadaWorkShopInfo> _workShops = new List<ScadaWorkShopInfo>();
        private ScadaWorkShopInfo _workShop;
        private List<ScadaWipResourceInfo> _resourceInfos = new List<ScadaWipResourceInfo>();
        private ScadaWipResourceInfo _resourceInfo;
        public ElectornDeviceItemsViewModel ElectornDeviceViewModel { get; private set; }
        protected override bool IsModelMap { get; set; }
        public OrgInfo OrgInfo
        {
            get { return _orgInfo; }
            set
            {
                // Changing the organisation reloads the workshop list but leaves WorkShop and
                // ResourceInfo as they were. The grid keeps its current rows until a different
                // resource is chosen.
                if (value != _orgInfo)
                {
                    _orgInfo = value;

                    this.WorkShops = GetScadaWorkShopInfos();
                    OnPropertyChanged("OrgInfo");
                }
            }
        }


        public ScadaWorkShopInfo WorkShop
        {
            get { return _workShop; }
            set
            {
                if (value != _workShop)
                {
                    _workShop = value;

                    ResourceInfos = GetScadaWipResourceInfos();

                    OnPropertyChanged("WorkShop");
                }
            }
        }


        public ScadaWipResourceInfo ResourceInfo
        {
            get { return _resourceInfo; }
            set
            {
                // Equal values do nothing, so reselecting the same resource neither saves nor
                // refetches.
                if (value != _resourceInfo)
                {
                    _resourceInfo = value;
                    OnPropertyChanged("ResourceInfo");
                    // The current grid is saved before the device list is fetched. SaveModel
                    // stores the edits into TotalElectornDevices, so the newly fetched devices
                    // carry them when the grid shows them.
                    this.ElectornDeviceViewModel.SaveModel();
                    var devices = GetElectornDevices();

                    this.ElectornDeviceViewModel.RefreshModel(devices);
                }
            }
        }

        public List<OrgInfo> OrgInfos
        {
            get { return _orgInfos; }
            set
            {
                if (value != _orgInfos)
                {
                    _orgInfos = value;
                    OnPropertyChanged("OrgInfos");
                }
            }
        }

        public List<ScadaWorkShopInfo> WorkShops
        {
            get { return _workShops; }
            set
            {
                if (value != _workShops)
                {
                    _workShops = value;
                    OnPropertyChanged("WorkShops");
                }
            }
        }


        public List<ScadaWipResourceInfo> ResourceInfos
        {
            get { return _resourceInfos; }
            set
            {
                if (value != _resourceInfos)
                {
                    _resourceInfos = value;
                    OnPropertyChanged("ResourceInfos");
                }
            }
        }

        /// <summary>
        /// Holds every stored MES-to-local device link; the grid starts on this full set until a
        /// resource is picked, and fetched rows take their local ids from it.
        /// </summary>
        public Dictionary<string, ElectornDevice> TotalElectornDevices { get; set; }


        public DeviceInfoViewModel(ElectronToolKitServer electronToolKitServer)
        {
            _electronToolKitServer = electronToolKitServer;
            Name = "DeviceInfoViewModel";
            TotalElectornDevices = _electronToolKitServer.Setting.ElectornDevices;
            ElectornDeviceViewModel = new ElectornDeviceItemsViewModel(this);
            AddChild(ElectornDeviceViewModel);
            ElectornDeviceViewModel.RefreshModel(TotalElectornDevices);
            Init();
            // Cleared after the initial load, so building this model, including a rebuild from the
            // main page, does not count as an edit.
            IsModify = false;
        }

        private void InitOrg()
        {
            try
            {
                // Without a URL no command is created and the organisation list stays as it is;
                // errors from creating the command or fetching are logged, not thrown.
                if (!string.IsNullOrWhiteSpace(_electronToolKitServer.Setting.MesServerUrl))
                {
                    command = new ElectronToolKitCommand(_electronToolKitServer);

                    GetOrgInfos();
                }

            }
            catch (Exception e)
            {
                Logger.Warn("初始化失败" + e.Message+",堆栈信息:"+e.StackTrace);
            }
        }

        private void Init()
        {
            InitOrg();
        }



        public void RefreshUrl()
        {
            // Re-creates the command from the current server settings and reloads organisations;
            // the chosen org, workshop and resource are kept.
            InitOrg();
        }



        public void GetOrgInfos()
        {
            try
            {
                // On failure OrgInfos keeps its previous value.
                OrgInfos = this.command.GetOrg();
            }
            catch (Exception)
            {
                Logger.Warn("获取组织失败");
            }

        }


        private List<ScadaWorkShopInfo> GetScadaWorkShopInfos()
        {
            List<ScadaWorkShopInfo> scadaWorkShopInfos = new List<ScadaWorkShopInfo>();
            try
            {
                if (this.OrgInfo == null)
                    return scadaWorkShopInfos;

                scadaWorkShopInfos = this.command.GetWorkShop(OrgInfo.Id);
                return scadaWorkShopInfos;
            }
            catch (Exception)
            {
                return scadaWorkShopInfos;
            }
        }

        private List<ScadaWipResourceInfo> GetScadaWipResourceInfos()
        {
            List<ScadaWipResourceInfo> scadaWipResourceInfos = new List<ScadaWipResourceInfo>();
            try
            {
                // Needs both org and workshop; for example, org set with workshop null gives an
                // empty list without a query.
                if (OrgInfo == null || WorkShop == null)
                    return new List<ScadaWipResourceInfo>();
                scadaWipResourceInfos = this.command.GetWipResource(this.OrgInfo.Id, WorkShop.Id);
                return scadaWipResourceInfos;
            }
            catch (Exception)
            {
                return scadaWipResourceInfos;
            }
        }

        private Dictionary<string, ElectornDevice> GetElectornDevices()
        {
            Dictionary<string, ElectornDevice> electornDevices = new Dictionary<string, ElectornDevice>();
            try
            {
                if (OrgInfo == null || ResourceInfo == null)
                    return electornDevices;
                // Keyed by MES device id. A duplicate id in the response makes ToDictionary throw,
                // and the catch turns that into an empty result.
                var devices = this.command.GetDevice(this.OrgInfo.Id, ResourceInfo.Id).ToDictionary(x => x.MesDeviceId, v => v);
                foreach (var item in devices)
                {
                    // Carries the local MELLARIA id already mapped to each MES device into the fetched
                    // rows. For example, a stored link 'A' to 5 shows 5 on the fetched row 'A'.
                    if (TotalElectornDevices.ContainsKey(item.Key))
                    {
                        item.Value.MELLARIADeviceId = TotalElectornDevices[item.Key].MELLARIADeviceId;
                    }
                }
                return devices;
            }
            catch (Exception)
            {
                return electornDevices;
            }
        }





        public override void LoadModel()
        {

        }

        public override void SaveModel()
        {
            this.ElectornDeviceViewModel.SaveModel();
            // Writes the full link map, not just the filtered rows, into the settings; persisting
            // it is left to the server's Save, which the main view model calls.
            _electronToolKitServer.Setting.ElectornDevices = TotalElectornDevices;
            IsModify = false;
        }
    }

}
