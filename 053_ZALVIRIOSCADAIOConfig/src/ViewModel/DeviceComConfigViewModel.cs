/*
 * Edits one communication device: its name, MES asset code, model and MES name, description,
 * enabled flag, manual-handling flag and Python script. The constructor builds two dialog commands
 * and calls LoadModel to copy the BaseDevice fields into the properties. Only after that does it
 * fetch the shared MesResourceCollection, which the MES picker reads and updates. ChooseMesDevice
 * opens the device picker and copies the chosen row into the three MES fields; OpenScript opens
 * the Python editor and stores the resulting text. SaveModel writes every property back onto the
 * same device object and clears IsModify.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.IOConfig.ViewModel.SelectMesDevice;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.System;
using ZALVIRIO.SCADA.ScriptConfig;
using ZALVIRIO.SCADA.ScriptConfig.ScriptObject;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class DeviceComConfigViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// Instance used by the Name setter to check the format of a proposed name before it is
        /// accepted.
        /// </summary>
        IsNameAttribute IsNameAttribute = new IsNameAttribute();

        /// <summary>
        /// 第一次加载DeviceComConfigViewModel时不检查名称是否与已有设备重复。
        /// </summary>
        private bool _firstLoad = true;

        public DeviceDataGridViewModel DeviceDataGridViewModel { get; set; }

        /// <summary>
        /// isModify tells whether an existing device is being edited (true) or a new one created
        /// (false); LoadModel uses it to decide where Enable comes from.
        /// </summary>
        public DeviceComConfigViewModel(DeviceDataGridViewModel deviceDataGridViewModel, BaseDevice device, bool isModify) : base(device)
        {
            _isModify = isModify;
            DeviceDataGridViewModel = deviceDataGridViewModel;
            // Both commands can always execute and show only their content text.
            ChooseMesDevice = new UICommand(ChooseContents, () => { return true; }, null, "...") { DisplayMode = DisplayMode.ContentOnly };
            OpenScript = new UICommand(ScriptEdit, () => { return true; }, null, "...") { DisplayMode = DisplayMode.ContentOnly };

            LoadModel();
            // Assigned after LoadModel, so loading never touches the MES collection;
            // ChooseContents reads it when the picker button is used.
            MesResourceCollection = MesResourceCollection.GetInstance();
        }

        #region private field

        private bool _isModify;
        private MesResourceCollection MesResourceCollection;
        private IUICommand _chooseMesDevice;

        /// <summary>
        /// 编辑脚本
        /// </summary>
        private IUICommand _openScript;

        private string _name;
        private string _AssetsCode;
        private string _MesModel;
        private string _MesDeviceName;
        private string _description;
        private bool _enable;
        private string _script;
        private string _scriptInfo;
        private bool _manualHandle;

        #endregion private field

        public IUICommand ChooseMesDevice
        {
            get { return _chooseMesDevice; }
            set
            {
                if (value != _chooseMesDevice)
                {
                    _chooseMesDevice = value;
                    OnPropertyChanged("ChooseMesDevice");
                }
            }
        }

        public IUICommand OpenScript
        {
            get
            {
                return _openScript;
            }

            set
            {
                if (value != _openScript)
                {
                    _openScript = value;
                    OnPropertyChanged("OpenScript");
                }
            }
        }

        private object ChooseContents(object[] paremeters)
        {
            // The picker starts from the resource chosen last time and the shared cache of device
            // lists keyed by resource name, so reopening it can show cached rows without a new
            // server query.
            SelectMesDevicesViewModel selectMesDevicesViewModel = new SelectMesDevicesViewModel(MesResourceCollection.SeleteItem, MesResourceCollection.Device_Dic);

            View.SelectMesDeviceView resourcesView = new View.SelectMesDeviceView(selectMesDevicesViewModel);
            // Modal; only a true result applies the selection, while cancel or close leaves every
            // field as it was.
            bool? result = ScadaWindowManager.ShowWindow(new AutoPopFrm() { ContentSource = resourcesView }.CreateWindowSetting("Mes设备数据"));
            if (result == true)
            {
                // With no row selected the MES fields keep their values, but the chosen resource
                // and its device list below are still stored.
                SelectMesDeviceViewModel mesDeviceViewModel = selectMesDevicesViewModel.SelectedRow as SelectMesDeviceViewModel;
                if (mesDeviceViewModel != null)
                {
                    // These setters ignore null or empty input, so a picked row with an empty code
                    // leaves the previous AssetsCode in place.
                    AssetsCode = mesDeviceViewModel.Code;
                    MesModel = mesDeviceViewModel.EquipModelCode;
                    MesDeviceName = mesDeviceViewModel.DeviceName;
                }

                // The shared collection remembers the resource for the next time the picker opens.
                MesResourceCollection.SeleteItem = selectMesDevicesViewModel.SelectedResource;
                if (MesResourceCollection.SeleteItem == null || selectMesDevicesViewModel.SelectedResource == null) return null;

                // Only a resource name already present as a key gets its cached list replaced with
                // the list the picker last loaded; unknown names are not added here.
                if (!string.IsNullOrEmpty(MesResourceCollection?.SeleteItem?.Name) && MesResourceCollection.Device_Dic.ContainsKey(MesResourceCollection.SeleteItem.Name))
                {
                    MesResourceCollection.Device_Dic[MesResourceCollection.SeleteItem.Name] = selectMesDevicesViewModel.MesDevices;
                }

            }
            return null;
        }

        private object ScriptEdit(object[] paremeters)
        {
            PythonEditWindow pythonEdit = new PythonEditWindow(new PythonEditWindowViewModel(Script), "程序-编辑器");
            pythonEdit.Owner = Application.Current.MainWindow;
            // ShowDialog blocks until the editor closes, so the reads below see its final state.
            pythonEdit.ShowDialog();

            // The shared script object manager is disposed after every edit session, whether or
            // not the script was saved.
            ScriptObjectManager.GetInstance().Dispose();

            // A saved session takes the editor text; otherwise the editor view model's
            // ProgramString is used, and either way the Script setter runs and refreshes
            // ScriptInfo.
            Script = pythonEdit.IsSave ? pythonEdit.EditorString : pythonEdit.PythonEditWindowViewModel.ProgramString;

            return null;
        }

        /// <summary>
        /// 通讯设备名称
        /// </summary>
        [DisplayName("名称")]
        [StringType(SelectorType.TextBox)]
        [IsName]
        public override string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    // Invalid names are dropped silently: the old name stays and no change
                    // notification is raised.
                    if (!IsNameAttribute.IsValid(value))
                    {
                        return;
                    }
                    // While the first LoadModel runs the duplicate check is skipped; afterwards a
                    // name that JudgeExistDevice reports among the grid's ChildViewModels is
                    // refused the same silent way.
                    if (!_firstLoad)
                    {
                        if (DeviceDataGridViewModel.JudgeExistDevice(DeviceDataGridViewModel.ChildViewModels, value))
                        {
                            return;
                        }
                    }
                    _name = value;
                    IsModify = true;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// 通讯设备IOT编码
        /// </summary>
        [DisplayName("编码")]
        [StringType(SelectorType.TextBox, CommandName = "ChooseMesDevice")]
        public string AssetsCode
        {
            get
            {
                return _AssetsCode;
            }
            set
            {
                if (_AssetsCode != value)
                {
                    // Empty input is ignored, so this field and the two MES fields below can be
                    // changed through the setter but never cleared.
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }
                    _AssetsCode = value;
                    IsModify = true;
                    OnPropertyChanged("AssetsCode");
                }
            }
        }

        /// <summary>
        /// 设备型号
        /// </summary>
        [DisplayName("型号")]
        [StringType(SelectorType.TextBox, CommandName = "ChooseMesDevice")]
        public string MesModel
        {
            get
            {
                return _MesModel;
            }
            set
            {
                if (_MesModel != value)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }
                    _MesModel = value;
                    IsModify = true;
                    OnPropertyChanged("MesModel");
                }
            }
        }

        [DisplayName("MES名称")]
        [StringType(SelectorType.TextBox, CommandName = "ChooseMesDevice")]
        public string MesDeviceName
        {
            get
            {
                return _MesDeviceName;
            }
            set
            {
                if (_MesDeviceName != value)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }
                    _MesDeviceName = value;
                    IsModify = true;
                    OnPropertyChanged("MesDeviceName");
                }
            }
        }

        /// <summary>
        /// 通讯设备描述
        /// </summary>
        [DisplayName("描述")]
        [StringType(SelectorType.TextBox)]
        public string Description
        {
            get
            {
                return _description;
            }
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
        /// 是否启用该通讯设备
        /// </summary>
        [DisplayName("是否启用")]
        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                if (_enable != value)
                {
                    _enable = value;
                    IsModify = true;
                    OnPropertyChanged("Enable");
                }
            }
        }

        /// <summary>
        /// ManualHandle and Script do not set IsModify, unlike the other editable properties, so
        /// changing only them leaves IsModify as it was.
        /// </summary>
        public bool ManualHandle
        {
            get
            {
                return _manualHandle;
            }
            set
            {
                if (value != _manualHandle)
                {
                    _manualHandle = value;
                    OnPropertyChanged("ManualHandle");
                }
            }
        }

        public string Script
        {
            get
            {
                return _script;
            }

            set
            {
                if (value != _script)
                {
                    _script = value;
                    OnPropertyChanged("Script");
                }
                // Recomputed on every assignment, even an unchanged one: empty or whitespace-only
                // text gives the not-configured label, anything else the configured label.
                ScriptInfo = string.IsNullOrWhiteSpace(_script) ? "未配置" : "已配置";
            }
        }

        public string ScriptInfo
        {
            get
            {
                return _scriptInfo;
            }

            set
            {
                if (value != _scriptInfo)
                {
                    _scriptInfo = value;
                    OnPropertyChanged("ScriptInfo");
                }
            }
        }

        #region Methods

        /// <summary>
        /// 加载模型的各项属性值
        /// </summary>
        public override void LoadModel()
        {
            try
            {
                if (Device != null)
                {
                    Name = Device.Name;
                    Description = Device.Description;
                    AssetsCode = Device.AssetsCode;
                    MesModel = Device.MesModel;
                    MesDeviceName = Device.MesDeviceName;
                    Script = Device.Script;
                    ManualHandle = Device.ManualHandle;
                    // An existing device keeps its stored Enable value; a new device is enabled by
                    // default.
                    if (_isModify)
                    {
                        Enable = Device.Enable;
                    }
                    else
                    {
                        Enable = true;
                    }

                    // The setters above mark IsModify while loading, so it is reset here and a
                    // freshly loaded device starts unmodified.
                    IsModify = false;
                }
                // Set even when Device is null, but skipped when a setter throws, in which case
                // later Name changes still bypass the duplicate check.
                _firstLoad = false;
            }
            catch (Exception ex)
            {
                // Load failures are logged and swallowed, leaving the properties partly loaded.
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// 保存模型的各项属性值
        /// </summary>
        public override void SaveModel()
        {
            try
            {
                // With no device nothing is written and IsModify keeps its value.
                if (Device != null)
                {
                    Device.Name = Name;
                    Device.AssetsCode = AssetsCode;
                    Device.MesModel = MesModel;
                    Device.Description = Description;
                    Device.Enable = Enable;
                    Device.MesDeviceName = MesDeviceName;
                    Device.Script = Script;
                    Device.ManualHandle = ManualHandle;
                    IsModify = false;

                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion Methods
    }
}
