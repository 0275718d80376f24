using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.IOConfig.View;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using DataType = ZALVIRIO.SCADA.IOCore.Tag.DataType;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    /// <summary>
    /// IO变量列表的一行：包装设备的 IIOTag，保存时按数据类型建对应的变量类
    /// </summary>
    public class IOTagViewModel : BaseViewModel
    {
        /// <summary>
        /// Wraps one device IIOTag as a grid row; the row's properties are edited copies until
        /// SaveModel writes them back.
        /// </summary>
        public IOTagViewModel(IOTagListViewModel parent, IIOTag tag)
        {
            Parent = parent;
            Model = tag;
            LoadModel();
            // Cleared after LoadModel so a freshly loaded row starts unmodified, whatever the load
            // assigned.
            IsModify = false;
            // Stays disabled when the row has no parent list, no device config, or an empty
            // IOTagConfigType.
            ChooseRegisterCommand = new UICommand(new Common.Command.CustomDelegate.DelegateCommand(ChooseRegister),
                () => !string.IsNullOrEmpty(IOTagListViewModel?.DeviceConfigInfo?.IOTagConfigType));
            ChooseConverterCommand = new UICommand(new Common.Command.CustomDelegate.DelegateCommand(ChooseConverter));
        }

        /// <summary>
        /// 寄存器的选择按钮：驱动有寄存器浏览界面（IOTagConfigType）时可用
        /// </summary>
        public UICommand ChooseRegisterCommand { get; }

        /// <summary>
        /// 数据转换的选择按钮
        /// </summary>
        public UICommand ChooseConverterCommand { get; }

        [CustomDatagridCol(ColumnType.Text, "名称", "Name")]
        public override string Name { get => base.Name; set => base.Name = value; }

        [CustomDatagridCol(ColumnType.Text, "描述", "Description")]
        public string Description { get; set; }

        public DataType DataType { get; set; } = DataType.Int32;

        [CustomDatagridCol(ColumnType.Text, "数据类型", "DataTypeText")]
        public string DataTypeText
        {
            get => SCADA.Helper.EnumHelper.ToDescription(DataType);
            // Text that does not parse as a DataType name or number leaves DataType unchanged.
            set { if (Enum.TryParse(value, out DataType dataType)) DataType = dataType; }
        }

        /// <summary>
        /// 寄存器地址
        /// </summary>
        [CustomDatagridCol(ColumnType.TxtButton, "寄存器", "Register", ChooseButtonCommand = "ChooseRegisterCommand", HideDeleteButton = true)]
        public string Register { get; set; }

        /// <summary>
        /// 寄存器地址（与 Register 同值）
        /// </summary>
        public string RegNo { get => Register; set => Register = value; }

        public int Length { get; set; }

        public int BitNo { get; set; }

        public int Cycle { get; set; }

        /// <summary>
        /// 读写方式（ReadWriteMode 的值）
        /// </summary>
        public int ReadWriteMode { get; set; } = (int)Common.Helper.ReadWriteMode.ReadWrite;

        /// <summary>
        /// 读写方式的名称（变量搜索的"读写类型"列）
        /// </summary>
        public string ReadWriteModeText => ((Common.Helper.ReadWriteMode)ReadWriteMode).ToString();

        /// <summary>
        /// 按寄存器的访问权限设定读写方式："R" 只读，"W" 只写，其他为读写
        /// </summary>
        public void ChangeSelectableRWMode(string mode)
        {
            // Exact, case-sensitive match; null or any other text gives ReadWrite.
            ReadWriteMode = (int)(mode == "R" ? Common.Helper.ReadWriteMode.ReadOnly
                : mode == "W" ? Common.Helper.ReadWriteMode.WriteOnly : Common.Helper.ReadWriteMode.ReadWrite);
        }

        /// <summary>
        /// 所在的变量列表
        /// </summary>
        public IOTagListViewModel IOTagListViewModel => Parent as IOTagListViewModel;

        public IoDataConverterMode ConverterMode { get; set; }

        /// <summary>
        /// 数据转换方式的名称
        /// </summary>
        [CustomDatagridCol(ColumnType.TxtButton, "数据转换", "ConverterModeText", ChooseButtonCommand = "ChooseConverterCommand", DataGridColTextDialogEditable = false, HideDeleteButton = true)]
        public string ConverterModeText
        {
            get => ConverterMode.ToString();
            // Text that does not parse leaves ConverterMode unchanged.
            set { if (Enum.TryParse(value, out IoDataConverterMode mode)) ConverterMode = mode; }
        }

        public int ConvertType { get; set; }

        public Dictionary<object, object> ValueTable { get; set; } = new Dictionary<object, object>();

        public string MaxValue { get; set; }

        public string MinValue { get; set; }

        public object MaxEngineerValue { get; set; }

        public object MinEngineerValue { get; set; }

        public string IOTagToEngineerExpression { get; set; }

        public string EngineerToIOTagExpression { get; set; }

        public string LinkTagFullName { get; set; }

        public object InitValue { get; set; }

        /// <summary>
        /// 历史存储设置，保存时交给列表的 DataBaseList
        /// </summary>
        public DispatcherSetting Setting { get; set; }

        /// <summary>
        /// 打开设备驱动的寄存器浏览界面，浏览界面把选定的寄存器写入本行
        /// </summary>
        private object ChooseRegister(params object[] parameters)
        {
            IRegisterBrowser browser = IOTagListViewModel?.DeviceConfigInfo?.GetRegisterBrowser();
            if (browser == null)
            {
                return null;
            }
            // The browser writes the chosen register through this row, so only a dialog result of
            // true counts as a change.
            if (!browser.Init(this, Register))
            {
                ScadaWorkbenchManager.ShowMessage(browser.ErrorMessage);
            }
            else if (ScadaWorkbenchManager.ShowWindow(browser.CreateWindowSetting()) == true)
            {
                // The browser set Register behind the grid's back, so the grid needs this
                // notification to refresh.
                OnPropertyChanged(nameof(Register));
                IsModify = true;
            }
            return null;
        }

        /// <summary>
        /// 打开数据转换界面，确定后转换方式存入本行
        /// </summary>
        private object ChooseConverter(params object[] parameters)
        {
            if (ScadaWorkbenchManager.ShowWindow(new ValuesChange(this).CreateWindowSetting()) == true)
            {
                OnPropertyChanged(nameof(ConverterModeText));
                IsModify = true;
            }
            return null;
        }

        /// <summary>
        /// 数值类型有最大最小值
        /// </summary>
        public bool JudgeIfIOTagHasMaxMinValue(DataType dataType)
        {
            // A type counts as having limits when its defaults give a non-null MaxValue.
            return new IOTagMaxMinDefaultValue(dataType).MaxValue != null;
        }

        public override void LoadModel()
        {
            var tag = Model as IIOTag;
            // A new row has no model yet, so its limits are the defaults for the current DataType
            // (Int32 unless set earlier).
            if (tag == null)
            {
                var values = new IOTagMaxMinDefaultValue(DataType);
                MaxValue = values.MaxValue?.ToString();
                MinValue = values.MinValue?.ToString();
                MaxEngineerValue = values.MaxEngineerValue;
                MinEngineerValue = values.MinEngineerValue;
                return;
            }
            Name = tag.Name;
            Description = tag.Description;
            LinkTagFullName = tag.LinkTagFullName;
            ReadWriteMode = (int)tag.ReadWriteMode;
            InitValue = tag.InitValue;
            // A tag without an address loads as a default IOAddress.
            var address = tag.Address ?? new IOAddress();
            DataType = address.DataType;
            Register = address.Register;
            Length = address.Length;
            BitNo = address.BitNo;
            Cycle = address.Cycle;
            ConverterMode = address.ConverterMode;
            ConvertType = address.ConvertType;
            // Copied so edits to the row's table do not reach the model before SaveModel.
            ValueTable = new Dictionary<object, object>(address.ValueTable ?? new Dictionary<object, object>());
            IOTagToEngineerExpression = address.IOTagToEngineerExpression;
            EngineerToIOTagExpression = address.EngineerToIOTagExpression;
            var type = tag.GetType();
            // Read by reflection because only some tag classes have limit properties; a missing
            // property leaves the value null.
            MaxValue = type.GetProperty("MaxValue")?.GetValue(tag)?.ToString();
            MinValue = type.GetProperty("MinValue")?.GetValue(tag)?.ToString();
            MaxEngineerValue = type.GetProperty("MaxEngineerValue")?.GetValue(tag);
            MinEngineerValue = type.GetProperty("MinEngineerValue")?.GetValue(tag);
        }

        public override void SaveModel()
        {
            var tag = Model as IIOTag;
            // A changed DataType needs a different tag class, so a new tag replaces the old one
            // and only Owner carries over. A null Address also compares unequal, so such a tag is
            // recreated too.
            if (tag == null || tag.Address?.DataType != DataType)
            {
                var newTag = CreateTag(DataType);
                if (tag != null) newTag.Owner = tag.Owner;
                tag = newTag;
                Model = tag;
            }
            tag.Name = Name;
            tag.Description = Description;
            tag.LinkTagFullName = LinkTagFullName;
            tag.ReadWriteMode = (Common.Helper.ReadWriteMode)ReadWriteMode;
            tag.InitValue = InitValue;
            // A new address and a copied ValueTable on every save, so the model never shares the
            // row's dictionary.
            tag.Address = new IOAddress
            {
                DataType = DataType,
                Register = Register,
                Length = Length,
                BitNo = BitNo,
                Cycle = Cycle,
                RwMode = (Common.Helper.ReadWriteMode)ReadWriteMode,
                ConverterMode = ConverterMode,
                ConvertType = ConvertType,
                ValueTable = new Dictionary<object, object>(ValueTable ?? new Dictionary<object, object>()),
                IOTagToEngineerExpression = IOTagToEngineerExpression,
                EngineerToIOTagExpression = EngineerToIOTagExpression
            };
            // Uses the runtime type of the possibly new tag, so limits land only on classes that
            // declare them.
            var type = tag.GetType();
            SetLimit(tag, type.GetProperty("MaxValue"), MaxValue);
            SetLimit(tag, type.GetProperty("MinValue"), MinValue);
            SetLimit(tag, type.GetProperty("MaxEngineerValue"), MaxEngineerValue);
            SetLimit(tag, type.GetProperty("MinEngineerValue"), MinEngineerValue);
            IsModify = false;
        }

        private static void SetLimit(IIOTag tag, System.Reflection.PropertyInfo property, object value)
        {
            // A null or empty limit keeps the tag's current value, and a missing property is
            // skipped.
            if (property == null || value == null || value.ToString() == "") return;
            property.SetValue(tag, IOAddress.ChangeType(value, property.PropertyType));
        }

        /// <summary>
        /// 数据类型对应的变量类
        /// </summary>
        public static IIOTag CreateTag(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Bool: return new BoolIOTag();
                case DataType.Int64: return new LongIOTag();
                case DataType.ULong: return new ULongIOTag();
                case DataType.Double: return new DoubleIOTag();
                case DataType.String: return new StringIOTag();
                case DataType.SByte: return new SByteIOTag();
                case DataType.Byte: return new ByteIOTag();
                case DataType.Int16: return new Int16IOTag();
                case DataType.UInt16: return new UInt16IOTag();
                case DataType.Int32: return new Int32IOTag();
                // BCD and BitString32 are kept in a UInt32 tag.
                case DataType.BCD:
                case DataType.BitString32:
                case DataType.UInt32: return new UInt32IOTag();
                case DataType.Float: return new FloatIOTag();
                case DataType.DateTime: return new DateTimeIOTag();
                // Any type not listed gets a DynamicIOTag.
                default: return new DynamicIOTag();
            }
        }
    }
}
