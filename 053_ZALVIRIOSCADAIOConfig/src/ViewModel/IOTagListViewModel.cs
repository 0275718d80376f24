using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using DataType = ZALVIRIO.SCADA.IOCore.Tag.DataType;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    /// <summary>
    /// 设备的IO变量列表：每行一个 IOTagViewModel，保存时写回设备的 IoTags
    /// </summary>
    public class IOTagListViewModel : CustomDataGridViewModel
    {
        public IOTagListViewModel(DeviceTreeNodeViewModel treeNode, BaseDevice device)
        {
            Parent = treeNode;
            Device = device;
            Model = device;
            BatchAddUIType = typeof(View.IOTagBatchAddView);
            LoadModel();
        }

        /// <summary>
        /// 批量添加界面以选中行为参考
        /// </summary>
        public override void GetBatchAddUIParaMeters()
        {
            BatchAddUIConstructorParameters = new object[] { SelectedRow as IOTagViewModel };
        }

        /// <summary>
        /// 所属设备
        /// </summary>
        public BaseDevice Device { get; set; }

        private DeviceConfigInfo _deviceConfigInfo;

        /// <summary>
        /// 设备驱动的配置信息，行的寄存器浏览界面由其 IOTagConfigType 指定
        /// </summary>
        public DeviceConfigInfo DeviceConfigInfo => _deviceConfigInfo ?? (_deviceConfigInfo = DeviceInfoHelper.GetDeviceConfigInfo(Device?.DeviceType));

        /// <summary>
        /// 保存时收集的变量历史存储设置（变量全名, 设置）
        /// </summary>
        public List<KeyValuePair<string, DispatcherSetting>> DataBaseList { get; } = new List<KeyValuePair<string, DispatcherSetting>>();

        private List<ColumnInfo> _columnInfos;

        /// <summary>
        /// 导入导出的列：属性、表头、导入时每格须通过的规则及转换；行以 (this, null) 构造
        /// </summary>
        public List<ColumnInfo> ColumnInfos => _columnInfos ?? (_columnInfos = new List<ColumnInfo>
        {
            new ColumnInfo("Name", "名称") { Rule = new NameRule(), ModelConstructParameters = new object[] { this, null } },
            ImportOrExportHelp.GetColumnInfo("Description", "描述"),
            ImportOrExportHelp.GetColumnInfo("DataTypeText", "数据类型", new IOTagDataTypeRule()),
            ImportOrExportHelp.GetColumnInfo("Register", "寄存器"),
            ImportOrExportHelp.GetColumnInfo("Length", "长度", new AllowNullNumberRule()),
            ImportOrExportHelp.GetColumnInfo("BitNo", "位", new AllowNullNumberRule()),
            ImportOrExportHelp.GetColumnInfo("Cycle", "采集周期", new AllowNullNumberRule()),
            ImportOrExportHelp.GetColumnInfo("ReadWriteMode", "读写模式", new RWModeRule(), new IntAndStringEnumConverter<ReadWriteMode>()),
            ImportOrExportHelp.GetColumnInfo("ConverterMode", "值转换模式", new ValueConvertModeRule(), new EnumConverter<IoDataConverterMode>()),
            ImportOrExportHelp.GetColumnInfo("ConvertType", "转换类型", new IoDataConvertTypeRule(), new IntAndStringEnumConverter<IoDataConvertType>()),
            ImportOrExportHelp.GetColumnInfo("MaxValue", "最大值", new AllowNullNumberRule()),
            ImportOrExportHelp.GetColumnInfo("MinValue", "最小值", new AllowNullNumberRule()),
            ImportOrExportHelp.GetColumnInfo("ValueTable", "值表", new ValueTableRule(), new ValueTableConverter())
        });

        public override void LoadModel()
        {
            if (Device?.IoTags == null) return;
            foreach (var tag in Device.IoTags)
            {
                AddChild(new IOTagViewModel(this, tag));
            }
            IsModify = false;
        }

        public override void SaveModel()
        {
            if (Device == null) return;
            DataBaseList.Clear();
            Device.IoTags.Clear();
            foreach (IOTagViewModel item in ChildViewModels.OfType<IOTagViewModel>())
            {
                item.SaveModel();
                var tag = (IIOTag)item.Model;
                tag.Owner = Device;
                Device.IoTags.Add(tag);
                if (item.Setting != null)
                {
                    DataBaseList.Add(new KeyValuePair<string, DispatcherSetting>(item.FullName, item.Setting));
                }
            }
            IsModify = false;
        }

        /// <summary>
        /// 新增一个变量，类型、地址随选中行
        /// </summary>
        public override bool Add()
        {
            var selected = SelectedRow as IOTagViewModel;
            var row = new IOTagViewModel(this, null);
            if (selected != null)
            {
                row.DataType = selected.DataType;
                row.ReadWriteMode = selected.ReadWriteMode;
                row.Cycle = selected.Cycle;
            }
            row.Name = GetNewName(NewTagName, GetMaxNum(NewTagName) + 1);
            AddChild(row);
            return base.Add();
        }

        /// <summary>
        /// 批量新增：名称、起始寄存器（数字时递增）、类型、描述取自批量添加界面
        /// </summary>
        public override bool BatchAdd(BaseBatchAddViewModel batchAddViewModel, BaseViewModel referenceBaseViewModel, ref int count, Dispatcher dispatcher)
        {
            var batch = batchAddViewModel as IOTagBatchAddViewModel;
            if (batch == null) return false;
            bool isNumber = int.TryParse(batch.StartIndex, out int start);
            for (int i = 0; i < batch.Amount; i++)
            {
                var row = new IOTagViewModel(this, null)
                {
                    DataType = (DataType)batch.DataType,
                    Register = isNumber ? (start + i).ToString() : batch.StartIndex,
                    Description = batch.Describe
                };
                row.Name = GetNewName(batch.Name, GetMaxNum(batch.Name) + 1);
                dispatcher.Invoke(() => AddChild(row));
                count++;
            }
            IsModify = true;
            return true;
        }

        /// <summary>
        /// 从 Excel 导入变量：每行经列规则检查后追加到本设备，与已有变量重名的改用新名称；有一格不合规则则不导入
        /// </summary>
        public override bool Import(string fileName, out string error)
        {
            var list = ImportAndExportHelper.Import<IOTagViewModel>(fileName, ColumnInfos, out error);
            if (list == null) return false;
            foreach (var row in list)
            {
                if (CheckExistSameName(row.Name))
                {
                    string front = GetIOTagFrontName(row.Name);
                    row.Name = GetNewName(front, GetMaxNum(front) + 1);
                }
                AddChild(row);
            }
            error = "共" + list.Count + "行";
            IsModify = true;
            return true;
        }

        public override bool Export(string fileName, out string error)
        {
            return ImportAndExportHelper.Export(fileName, ChildViewModels.OfType<IOTagViewModel>(), ColumnInfos, out error);
        }
    }
}
