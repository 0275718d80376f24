using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ZALVIRIO.SCADA.Common.Diapatcher;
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
            LoadModel();
        }

        /// <summary>
        /// 所属设备
        /// </summary>
        public BaseDevice Device { get; set; }

        /// <summary>
        /// 保存时收集的变量历史存储设置（变量全名, 设置）
        /// </summary>
        public List<KeyValuePair<string, DispatcherSetting>> DataBaseList { get; } = new List<KeyValuePair<string, DispatcherSetting>>();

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
    }
}
