/*
 * Edits the network services of one NetServer in a data grid, with one NetServiceItemViewModel
 * child per service and server-wide settings held in ConfigViewModel. LoadModel builds the
 * children and ChildrenMap from the server, and SaveModel writes the children back into the
 * server's service list before persisting it. Export writes the current configuration to a JSON
 * file, and import reads one back. An import either merges into an existing child with the same IP
 * and port or builds a new service. Import and delete add or remove module groups through the IO
 * and ScadaH commands taken from UICmdContainer, then call SaveModel at once, so each of these
 * actions is written to the server without a separate save.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.NetService;
using ZALVIRIO.SCADA.NetService.NetServiceModules;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.NetServiceConfig.ViewModel
{
    /// <summary>
    /// Grid view model whose rows are NetServiceItemViewModel children; most toolbar buttons are
    /// hidden, so rows change only through delete and import.
    /// </summary>
    public class NetServiceViewModel : CustomDataGridViewModel
    {
        private NetServer _server;
        /// <summary>
        /// Built by LoadModel and read by SaveModel and ExportService; it holds the server-level
        /// settings that SaveModel writes back into NetServerConfig.
        /// </summary>
        internal NetServerConfigViewModel ConfigViewModel { get; set; }

        private Dictionary<string, NetServiceItemViewModel> _childrenMap;
        /// <summary>
        /// Lookup of child view models by service name, created empty on first read; DeleteService
        /// and GenerateNewNetService keep it in step with the child list.
        /// </summary>
        public Dictionary<string, NetServiceItemViewModel> ChildrenMap
        {
            get { return _childrenMap ??(_childrenMap=new Dictionary<string, NetServiceItemViewModel>()); }
            set
            {
                _childrenMap = value;
                OnPropertyChanged("ChildrenMap");
            }
        }
        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// Model holds the server while LoadModel runs and is then replaced with the service list,
        /// so the grid's Model ends up as the list of services.
        /// </summary>
        public NetServiceViewModel(NetServer server)
        {
            Model = server;
            Name = server.NetServiceGroup.Name;
            _server = server;
            // Only the tool panel and the save button stay visible; the add, batch add, clear,
            // input, insert and output buttons are hidden.
            HiddenToolPanel = false;
            HiddenToolAddButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolClearButton = true;
            HiddenToolInputButton = true;
            HiddenToolInsetButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolSaveButton = false;
            LoadModel();
            Model = _server.NetServiceGroup.NetServices;
        }

        public override void LoadModel()
        {
            // The config view model wraps the server's NetServerConfig, and its project name is
            // then overwritten with the name of the current server host's project.
            ConfigViewModel = new NetServerConfigViewModel(_server.NetServiceGroup.NetServerConfig,string.Empty);
            ConfigViewModel.ProjectName = ServerHostManager.GetServerHost().Project.Name;
            foreach (var service in _server.NetServiceGroup.NetServices)
            {
                // ChildrenMap is keyed by service name, so a second service with the same name is
                // shown as a child but not entered in the map.
                var item = new NetServiceItemViewModel(service);
                AddChild(item);
                if (!ChildrenMap.ContainsKey(service.Name))
                {
                    ChildrenMap.Add(item.Name,item);
                }   
            }
           
            // Loading is not an edit, so the modified flag is cleared once the children exist.
            IsModify = false;
        }

        /// <summary>
        /// Rebuilds the server's service list from scratch, in the order of the child view models,
        /// so removed rows are dropped and the list matches the grid.
        /// </summary>
        public override void SaveModel()
        {
            _server.NetServiceGroup.NetServices.Clear();
            foreach (var baseViewModel in base.ChildViewModels)
            {
                // Each child saves its own edits first, so the module pruning below sees the
                // child's current Config.Services.
                baseViewModel.SaveModel();
                NetServiceItemViewModel viewModel = baseViewModel as NetServiceItemViewModel;
                if (viewModel != null)
                {
                    var config = viewModel.NetService.Config;
                    // Drops every service module whose type has no entry in Config.Services. The
                    // loop runs backwards so RemoveAt does not shift indexes still to be visited;
                    // for example, with modules [IO, Tag, Alarm] and entries only for IO and
                    // Alarm, i=1 removes Tag.
                    for (int i = viewModel.NetService.ServiceModules.Count - 1; i >= 0; i--)
                    {
                        if (!config.Services.ContainsKey(viewModel.NetService.ServiceModules[i].ServiceModuleType))
                        {
                            viewModel.NetService.ServiceModules.RemoveAt(i);
                        }
                    }
                }
                _server.NetServiceGroup.NetServices.Add(viewModel?.NetService);
            }
            // The server config is taken from the config view model only after the services are
            // rebuilt, and then _server.Save persists the whole server.
            _server.NetServiceGroup.NetServerConfig = ConfigViewModel.Save();
            _server.Save();
            IsModify = false;
        }

        /// <summary>
        /// Deletion goes through DeleteService, which asks for confirmation; true is returned even
        /// if the user cancels or the row is not a service item.
        /// </summary>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            DeleteService(selectedBaseViewModel as NetServiceItemViewModel);
            return true;
        }


        /// <summary>
        /// Copies project name, IP, port and service name from ConfigViewModel into an
        /// import/export model, adds one string per module type, and writes it as UTF-8 JSON. Any
        /// exception is logged and shown as an export failure.
        /// </summary>
        internal void ExportService(string fileName)
        {
            try
            {
                NetServiceImportExportModel model = new NetServiceImportExportModel();
                model.ProjectName = ConfigViewModel.ProjectName;
                model.IP = ConfigViewModel.IP;
                model.Port = ConfigViewModel.Port;
                model.ServiceName = ConfigViewModel.ServiceName;

                UICmdContainer container = UICmdContainer.GetInstance();
                foreach (var item in ConfigViewModel.Services)
                {
                    if (item.Key == ServiceModuleType.IO)
                    {
                        string value = "";
                        IUICmd uiCmd = container.GetUICmd(ModuleType.IO);
                        // Only groups marked IsUsed are sent to the command, and it turns them
                        // into the string stored for this module type.
                        var list= GetGroups(item.Value);
                        if (list != null&&list.Count>0)
                        {
                            value = uiCmd.GetNetServiceModuleStr(model.ServiceName, list);
                            // An empty string from the command leaves this module type out of the
                            // exported file.
                            if (!string.IsNullOrEmpty(value))
                            {
                                model.ServiceModules.Add(item.Key, value);
                            }
                        }
                    }
                    else if (item.Key == ServiceModuleType.Tag)
                    {
                        string value = "";
                        IUICmd uiCmd = container.GetUICmd(ModuleType.ScadaH);
                        var list=GetGroups(item.Value);
                        if (list != null && list.Count > 0)
                        {
                            value = uiCmd.GetNetServiceModuleStr(model.ServiceName, list);
                            if (!string.IsNullOrEmpty(value))
                            {
                                model.ServiceModules.Add(item.Key, value);
                            }
                        }
                    
                    }
                    else
                    {
                        // Other module types carry no group data; they are exported with an empty
                        // value when their first group is in use. An empty group list throws here,
                        // and the catch below reports that as an export failure.
                        if (item.Value[0].IsUsed)
                        {
                            model.ServiceModules.Add(item.Key, string.Empty);
                        }
                    }
                }
                JsonHelper.JsonSerializeToFile(model, fileName, Encoding.UTF8);
                ScadaWorkbenchManager.ShowMessage("导出成功", "提示");
            }
            catch (Exception e)
            {
                Logger.WarnException(e);
                ScadaWorkbenchManager.ShowMessage("导出失败", "提示");
            }
        }

        /// <summary>
        /// Returns the full names of the used groups in input order; the result is an empty list,
        /// not null, when none are used.
        /// </summary>
        private List<string> GetGroups(List<ModuleGroupInfo> infos)
        {
            List<string> list=new List<string>();
            foreach (var info in infos)
            {
                if (info.IsUsed)
                {
                    list.Add(info.GroupFullName);
                }
            }
            return list;
        }

        /// <summary>
        /// Asks before deleting. On OK it removes the service's module groups from the IO and
        /// ScadaH commands, then removes the row from ChildrenMap and the child list, and saves at
        /// once.
        /// </summary>
        internal void DeleteService(NetServiceItemViewModel item)
        {
            if (item == null)
            {
                return;
            }
            if (MessageBox.Show(string.Format("是否删除服务{0}",item.Name),"提示",MessageBoxButton.OKCancel)==MessageBoxResult.Cancel)
            {
                return;
            }
            UICmdContainer container = UICmdContainer.GetInstance();
            IUICmd uiCmd = container.GetUICmd(ModuleType.IO);
            var name = item.Name;
            // The null-conditional call skips a command that is not present in the container.
            uiCmd?.DeleteServiceModuleGroup(name, null);

            IUICmd uiCmd2 = container.GetUICmd(ModuleType.ScadaH);
            uiCmd2?.DeleteServiceModuleGroup(name, null);


            ChildrenMap.Remove(item.Name);
            RemoveChild(item, true);

            SaveModel();
        }


        /// <summary>
        /// Reads an import/export model from a UTF-8 JSON file. It returns early if the file gives
        /// no model, or if CheckServiceIsExist found a service with the same IP and port, whether
        /// or not the user merged. Otherwise it builds a new service and saves.
        /// </summary>
        internal void ImportService(string fileName)
        {
            try
            {
                NetServiceImportExportModel _model =
                    JsonHelper.JsonDeserializeFromFile(fileName, typeof(NetServiceImportExportModel), Encoding.UTF8) as
                        NetServiceImportExportModel;
                if (_model == null)
                {
                    ScadaWorkbenchManager.ShowMessage("导入失败", "提示");
                    return;
                }
                if (CheckServiceIsExist(_model))
                {
                    return;
                }

                // A new service whose name already exists in ChildrenMap is refused before any
                // module groups are registered, and the import reports failure.
                if (ChildrenMap.ContainsKey(_model.ServiceName))
                {
                    ScadaWorkbenchManager.ShowMessage("导入失败", "提示");
                    return;
                }
                GenerateNewNetService(_model);
                SaveModel();
                ScadaWorkbenchManager.ShowMessage("导入成功", "提示");
            }
            catch (Exception e)
            {
                Logger.WarnException(e);
                ScadaWorkbenchManager.ShowMessage("导入失败", "提示");
            }
        }

        /// <summary>
        /// 生成新的网络服务，并填充下面的子集
        /// </summary>
        private void GenerateNewNetService(NetServiceImportExportModel model)
        {
            // For IO and Tag, the groups are first registered with the matching command under the
            // service name. Only if that succeeds are the names read back stored as used group
            // infos, and a module is added. Alarm gets one fixed used group named Alarm, and other
            // module types are ignored.
            NetService.NetService newService = new NetService.NetService();
            UICmdContainer container = UICmdContainer.GetInstance();
            foreach (var item in model.ServiceModules)
            {
                if (item.Key == ServiceModuleType.IO)
                {
                    IUICmd uiCmd = container.GetUICmd(ModuleType.IO);
                    if (uiCmd.AddServiceModuleGroup(model.ServiceName, item.Value))
                    {
                        var groups=uiCmd.GetNetServiceGroups(model.ServiceName, false);
                        newService.Config.Services.Add(item.Key,GetGroupInfo(groups));
                        newService.ServiceModules.Add(new IOServiceModule());
                    }
                }
                else if(item.Key == ServiceModuleType.Tag)
                {
                    IUICmd uiCmd = container.GetUICmd(ModuleType.ScadaH);
                    if (uiCmd.AddServiceModuleGroup(model.ServiceName, item.Value))
                    {
                        var groups=uiCmd.GetNetServiceGroups(model.ServiceName, false);
                        newService.Config.Services.Add(item.Key,GetGroupInfo(groups));
                        newService.ServiceModules.Add(new TagServiceModule());
                    }
                }
                else if (item.Key == ServiceModuleType.Alarm)
                {
                    newService.Config.Services.Add(item.Key,new List<ModuleGroupInfo>()
                    {
                        new ModuleGroupInfo()
                        {
                          GroupFullName="Alarm",
                          IsUsed=true
                        }
                    });
                    newService.ServiceModules.Add(new AlarmServiceModel());
                }
            }
            newService.Name = model.ServiceName;
            newService.Description = model.Description;
            newService.Config.IP = model.IP;
            newService.Config.RDDCIP = model.RDDCIP;
            newService.Config.Port = model.Port;
            newService.Config.ProjectName = model.ProjectName;
            var viewModel = new NetServiceItemViewModel(newService);
            // Dictionary.Add throws on a duplicate name; ImportService checks ChildrenMap before
            // calling here.
            ChildrenMap.Add(viewModel.Name, viewModel);
            AddChild(viewModel);
            // Selects the new row so the imported service is shown as the current one.
            SelectedRow = viewModel;
        }

        /// <summary>
        /// Turns each group name into a ModuleGroupInfo marked used, keeping the input order.
        /// </summary>
        List<ModuleGroupInfo> GetGroupInfo(List<string> groups)
        {
            var infos = new List<ModuleGroupInfo>();
            foreach (var group in groups)
            {
                ModuleGroupInfo groupInfo = new ModuleGroupInfo()
                {
                    GroupFullName = group,
                    IsUsed = true
                };
                infos.Add(groupInfo);
            }
            return infos;
        }

        /// <summary>
        /// Looks for the first child whose IP and Port both equal the imported ones and returns
        /// true as soon as one is found, whether or not the user agrees to merge, so ImportService
        /// stops. It returns false only when no child matches.
        /// </summary>
        private bool CheckServiceIsExist(NetServiceImportExportModel model)
        {
            foreach (NetServiceItemViewModel viewModel in ChildViewModels)
            {
                if (viewModel.IP == model.IP && viewModel.Port == model.Port)
                {
                    if (MessageBox.Show("检测到网络服务中已存在此服务，是否合并?", "提示", MessageBoxButton.OKCancel) ==
                        MessageBoxResult.OK)
                    {
                        // On merge, the existing service keeps its own name, IP and port. Only the
                        // project name, description and modules are taken from the file.
                        viewModel.NetService.Config.ProjectName = model.ProjectName;
                        viewModel.Description = model.Description;
                        UICmdContainer container = UICmdContainer.GetInstance();
                        foreach (var item in model.ServiceModules)
                        {
                            if (item.Key == ServiceModuleType.IO)
                            {
                                IUICmd uiCmd = container.GetUICmd(ModuleType.IO);
                                if (uiCmd.AddServiceModuleGroup(viewModel.Name, item.Value))
                                {
                                    var groups = uiCmd.GetNetServiceGroups(viewModel.Name, false);
                                    // A module object is added only when the type had no Services
                                    // entry; otherwise the old entry is removed, because
                                    // Dictionary.Add would throw on the existing key. Either way,
                                    // the entry is replaced by the groups read back from the
                                    // command.
                                    if (!viewModel.NetService.Config.Services.ContainsKey(item.Key))
                                    {
                                        viewModel.NetService.ServiceModules.Add(new IOServiceModule());
                                    }
                                    else
                                    {
                                        viewModel.NetService.Config.Services.Remove(item.Key);
                                    }
                                    viewModel.NetService.Config.Services.Add(item.Key, GetGroupInfo(groups));
                                }
                            }
                            else if (item.Key == ServiceModuleType.Tag)
                            {
                                IUICmd uiCmd = container.GetUICmd(ModuleType.ScadaH);
                                if (uiCmd.AddServiceModuleGroup(viewModel.Name, item.Value))
                                {
                                    var groups = uiCmd.GetNetServiceGroups(viewModel.Name, false);
                                    if (!viewModel.NetService.Config.Services.ContainsKey(item.Key))
                                    {
                                        viewModel.NetService.ServiceModules.Add(new TagServiceModule());
                                    }
                                    else
                                    {
                                        viewModel.NetService.Config.Services.Remove(item.Key);
                                    }
                                    viewModel.NetService.Config.Services.Add(item.Key, GetGroupInfo(groups));
                                }
                            }
                            else if (item.Key == ServiceModuleType.Alarm)
                            {
                                // An existing Alarm entry is left as it is; Alarm is only added
                                // when the service has none.
                                if (!viewModel.NetService.Config.Services.ContainsKey(item.Key))
                                {
                                    viewModel.NetService.Config.Services.Add(item.Key, new List<ModuleGroupInfo>()
                                    {
                                        new ModuleGroupInfo()
                                        {
                                            GroupFullName = "Alarm",
                                            IsUsed = true
                                        }
                                    });
                                    viewModel.NetService.ServiceModules.Add(new AlarmServiceModel());
                                }
                            }
                        }
                        // The service description is refreshed before SaveModel writes the merged
                        // service back to the server.
                        viewModel.UpdateServiceDescription();
                        SaveModel();
                        ScadaWorkbenchManager.ShowMessage("导入成功", "提示");
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
