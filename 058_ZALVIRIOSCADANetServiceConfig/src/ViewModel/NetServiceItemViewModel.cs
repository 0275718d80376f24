/*
 * One data grid row for a NetService. Its properties mirror the service's name, config IP and
 * port, connection tag path and description, and LoadModel and SaveModel copy them in each
 * direction. Column layout and button commands are declared through CustomDatagridCol attributes
 * that name the command properties as strings. The ApplicationService text is derived from which
 * service modules are in use and is recomputed after construction and after the service dialog is
 * confirmed. The tag path is picked through the variable browser and cleared through a delete
 * command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.NetService;
using ZALVIRIO.SCADA.NetService.NetServiceModules;
using ZALVIRIO.SCADA.NetServiceConfig.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.VariableBrowser;

namespace ZALVIRIO.SCADA.NetServiceConfig.ViewModel
{
    public class NetServiceItemViewModel : BaseCustomDataGridRow, ICollectionViewModel
    {
        private string _name;
        private string _ip;
        private int _port;
        private string _applicationService;
        private string _tagPath;
        private string _description;
        internal NetService.NetService NetService { get; set; }
        protected override bool IsModelMap { get; set; } = true;
        #region 绑定属性
        /// <summary>
        /// 服务命令
        /// </summary>
        public UICommand OpenServiceCommand { get; set; }

        /// <summary>
        /// Named as the choose command of the TagPath column attribute.
        /// </summary>
        public UICommand EditTagPathCommand { get; set; }

        /// <summary>
        /// Named as the delete command of the TagPath column attribute.
        /// </summary>
        public UICommand DeleteTagPathCommand { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [CustomDatagridCol(ColumnType.String, "名称", "Name", MinWidth = 150)]
        public override string Name
        {
            get { return _name; }
            set
            {
                this._name = value;
                this.IsModify = true;
                this.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// IP
        /// </summary>
        [CustomDatagridCol(ColumnType.String, "IP", "IP", MinWidth = 150)]
        public string IP
        {
            get { return this._ip; }
            set
            {
                this._ip = value;
                this.IsModify = true;
                this.OnPropertyChanged("IP");
            }
        }

        /// <summary>
        /// 端口
        /// </summary>
        [CustomDatagridCol(ColumnType.String, "端口号", "Port", MinWidth = 150)]
        public int Port
        {
            get { return this._port; }
            set
            {
                this._port = value;
                this.IsModify = true;
                this.OnPropertyChanged("Port");
            }
        }

        /// <summary>
        /// 应用服务
        /// </summary>
        [CustomDatagridCol(ColumnType.Command, "应用服务", "ApplicationService",
            ChooseButtonCommand = "OpenServiceCommand",
            IsReadOnlySource = "ReadOnly",
            MinWidth = 200)]
        public string ApplicationService
        {
            get { return this._applicationService; }
            set
            {
                this._applicationService = value;
                this.IsModify = true;
                this.OnPropertyChanged("ApplicationService");
            }
        }

        /// <summary>
        /// 连接状态
        /// </summary>
        [CustomDatagridCol(ColumnType.Command, "连接状态", "TagPath", Order = 1,
            ChooseButtonCommand = "EditTagPathCommand",
            DeleteButtonCommand = "DeleteTagPathCommand",
            MinWidth = 150)]
        [ReferenceAttribute("关联变量", false)]
        public string TagPath
        {
            get
            {
                return this._tagPath;
            }
            set
            {
                // Assigning the current value again leaves IsModify untouched, whereas the other
                // setters mark the row modified on every assignment.
                if (this._tagPath != value)
                {
                    this._tagPath = value;

                    this.OnPropertyChanged("TagPath");
                    this.IsModify = true;
                }
            }

        }


        [CustomDatagridCol(ColumnType.MultiLine, "描述", "Description", MinWidth = 155)]
        public string Description
        {
            get { return this._description; }
            set
            {
                this._description = value;
                this.IsModify = true;
                this.OnPropertyChanged("Description");
            }
        }


        /// <summary>
        /// 是否为只读
        /// </summary>
        public bool ReadOnly { get; set; } = true;

        #endregion commit
        public NetServiceItemViewModel(NetService.NetService model)
        {
            this.OpenServiceCommand = new UICommand(this.OpenServiceDialog);
            this.EditTagPathCommand = new UICommand(this.EditTagPath);
            this.DeleteTagPathCommand = new UICommand(this.DeleteTagPath);
            this.NetService = model;
            this.Model = model;
            this.Name = model.Name;
            // LoadModel fills the bound fields from the model; UpdateServiceDescription must
            // follow because LoadModel does not set ApplicationService.
            this.LoadModel();
            this.UpdateServiceDescription();
        }

        #region 回调
        /// <summary>
        /// 删除标签
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object DeleteTagPath(object[] paremeters)
        {
            // Goes through the setter, so an existing path is cleared and the row marked modified,
            // while an already empty path changes nothing.
            TagPath = string.Empty;
            return null;
        }

        /// <summary>
        /// 变量列
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object EditTagPath(object[] paremeters)
        {
            List<ModuleType> typeList = new List<ModuleType>()
            {
                ModuleType.MonitorVariable
            };
            // Opens the variable browser limited to monitor variables, starting from the current
            // TagPath.
            string pathString = UICmdContainer.GetInstance()
                .OpenBrowser(typeList, TagPath, null, ValueEnum.BitAddress | ValueEnum.ClassificationVar, false);
            // A null or empty result, as from a cancelled browser, keeps the existing path.
            if (string.IsNullOrEmpty(pathString))
            {
                return null;
            }

            TagPath = pathString;
            return null;
        }

        /// <summary>
        /// 打开服务弹窗
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object OpenServiceDialog(object[] paremeters)
        {
            // The dialog edits the service's own Config object, and the row's Name is passed as
            // the service name.
            NetServerConfigViewModel netServerConfigViewModel = new NetServerConfigViewModel(this.NetService.Config, this.Name);
            ServiceConfigViewModel configViewModel = new ServiceConfigViewModel(netServerConfigViewModel);
            ServiceConfigView serviceConfigView = new ServiceConfigView(configViewModel)
            {
                Owner = Application.Current.MainWindow,
            };

            if (serviceConfigView.ShowDialog() == true)
            {
                // On confirm, Save writes IP, Port and Services into NetService.Config. The
                // service column is then recomputed, and when the row's Parent is a
                // NetServiceViewModel the whole model is saved.
                netServerConfigViewModel.Save();
                //取出服务模块信息更新服务栏位
                this.UpdateServiceDescription();
                (this.Parent as NetServiceViewModel)?.SaveModel();
            }
            return null;
        }
        #endregion
        /// <summary>
        /// 更新服务描述
        /// </summary>
        internal void UpdateServiceDescription()
        {
            //取出服务模块信息更新服务栏位
            var serviceValue = "";
            foreach (KeyValuePair<ServiceModuleType, List<ModuleGroupInfo>> pair in this.NetService.Config.Services)
            {
                // A module type counts as in use only when its list is non-empty and its first
                // group has IsUsed set; later groups are not checked. For example, {A: [used], B:
                // [], C: [unused, used]} yields "A".
                if (pair.Value.Count == 0 || !pair.Value.ToList()[0].IsUsed)
                {
                    continue;
                }

                // Joins key names with commas and no leading comma: the first hit gives "A" and a
                // second gives "A,D", in dictionary enumeration order.
                serviceValue = string.IsNullOrEmpty(serviceValue) ? pair.Key.ToString() : serviceValue + "," + pair.Key.ToString();
            }

            this.ApplicationService = serviceValue;
        }

        #region 方法
        /// <summary>
        /// 调用后处理改变模型
        /// </summary>
        public override void LoadModel()
        {
            // Copies from the service and its Config; every setter except TagPath marks the row
            // modified even when the value is unchanged.
            this.Name = NetService.Name;
            this.IP = this.NetService.Config.IP;
            this.Port = this.NetService.Config.Port;
            this.TagPath = this.NetService.ConnectionPath;
            this.Description = NetService.Description;
        }

        /// <summary>
        /// 提交修改的属性值
        /// </summary>

        public override void SaveModel()
        {
            // Writes back the same five values that LoadModel reads; ApplicationService is derived
            // and is not written back.
            this.NetService.Name = this.Name;
            this.NetService.Config.IP = this.IP;
            this.NetService.Config.Port = this.Port;
            this.NetService.Description = this.Description;
            this.NetService.ConnectionPath = this.TagPath;
        }
        #endregion

        /// <summary>
        /// 获取变量值
        /// </summary>
        /// <returns></returns>
        public List<IRefObject> GetValues()
        {
            List<IRefObject> refObjects = new List<IRefObject>();
            // Returns an empty list when there is no service or it yields no values; otherwise
            // only the values that are IRefObject are kept.
            List<IBaseObject> baseObjs = this.NetService?.GetValues();
            if (baseObjs != null && baseObjs.Count > 0)
            {
                refObjects = this.NetService.GetValues().OfType<IRefObject>().ToList();
            }
            return refObjects;
        }
    }
}
