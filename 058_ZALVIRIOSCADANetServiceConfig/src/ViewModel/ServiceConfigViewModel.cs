using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.NetService;
using ZALVIRIO.SCADA.NetService.NetServiceModules;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;

namespace ZALVIRIO.SCADA.NetServiceConfig.ViewModel
{
    /// <summary>
    /// 服务配置弹窗：服务名称及所选的服务模块（IO、变量分组，报警）
    /// </summary>
    public class ServiceConfigViewModel : BaseViewModel
    {
        private readonly NetServerConfigViewModel _configViewModel;
        private readonly TreeNodeNomalViewModel _root = new TreeNodeNomalViewModel();
        private string _name;

        protected override bool IsModelMap { get; set; } = false;

        /// <summary>
        /// 本地服务（导出）时名称可编辑，远程服务的名称沿用服务行的名称
        /// </summary>
        public bool IsOwnerService { get; private set; }

        public override string Name
        {
            get { return this._name; }
            set
            {
                this._name = value;
                this.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// 服务模块树：每个模块一个节点，其下为该服务的分组
        /// </summary>
        public ITreeViewModel TreeViewModel
        {
            get { return this._root; }
        }

        public ServiceConfigViewModel(NetServerConfigViewModel configViewModel, bool isExport = false)
        {
            this._configViewModel = configViewModel;
            this.IsOwnerService = isExport;
            this.Name = configViewModel.ServiceName;
            this.LoadModel();
        }

        public override void LoadModel()
        {
            UICmdContainer container = UICmdContainer.GetInstance();
            this.AddModuleNode(ServiceModuleType.IO, container.GetUICmd(ModuleType.IO)?.GetNetServiceTree(this.Name));
            this.AddModuleNode(ServiceModuleType.Tag, container.GetUICmd(ModuleType.ScadaH)?.GetNetServiceTree(this.Name));
            this.AddModuleNode(ServiceModuleType.Alarm, null);
        }

        private void AddModuleNode(ServiceModuleType type, TreeNodeBaseViewModel groups)
        {
            var node = new TreeNodeNomalViewModel
            {
                Name = type.ToString(),
                CheckBoxIsUsed = true,
                AllowReName = false,
                IsNotifyWhenChecked = true,
                Model = type
            };
            this._root.AddChild(node);
            List<ModuleGroupInfo> infos;
            this._configViewModel.Services.TryGetValue(type, out infos);
            if (groups == null)
            {
                node.IsChecked = infos != null && infos.Any(i => i.IsUsed);
                return;
            }
            node.AddChild(groups);
            foreach (var group in GetGroupNodes(groups))
            {
                group.IsChecked = infos != null && infos.Any(i => i.IsUsed && i.GroupFullName == GetGroupFullName(node, group));
            }
        }

        /// <summary>
        /// 保存：勾选的分组写入服务配置，未勾选任何分组的模块不再提供
        /// </summary>
        public override void SaveModel()
        {
            foreach (TreeNodeBaseViewModel node in this._root.ChildViewModels)
            {
                ServiceModuleType type = (ServiceModuleType)node.Model;
                var groups = GetGroupNodes(node).Skip(1).ToList();
                var infos = groups.Count == 0
                    ? new List<ModuleGroupInfo> { new ModuleGroupInfo { GroupFullName = type.ToString().Replace("Module", ""), IsUsed = node.IsChecked == true } }
                    : groups.Select(g => new ModuleGroupInfo { GroupFullName = GetGroupFullName(node, g), IsUsed = g.IsChecked == true }).ToList();
                if (infos.Any(i => i.IsUsed))
                {
                    this._configViewModel.Services[type] = infos;
                }
                else
                {
                    this._configViewModel.Services.Remove(type);
                }
            }
            this._configViewModel.ServiceName = this.Name;
        }

        internal void Save()
        {
            this.SaveModel();
        }

        private static IEnumerable<TreeNodeBaseViewModel> GetGroupNodes(TreeNodeBaseViewModel node)
        {
            yield return node;
            foreach (var child in node.ChildViewModels)
            {
                foreach (var item in GetGroupNodes(child))
                {
                    yield return item;
                }
            }
        }

        private static string GetGroupFullName(TreeNodeBaseViewModel moduleNode, TreeNodeBaseViewModel group)
        {
            return group.FullName.Substring(moduleNode.FullName.Length + 1);
        }
    }
}
