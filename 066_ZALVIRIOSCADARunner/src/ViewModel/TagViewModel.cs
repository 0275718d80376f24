using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using TagDataType = ZALVIRIO.SCADA.IOCore.Tag.DataType;

namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    /// <summary>
    /// 运行时变量表的一行：变量的配置与实时值；值、质量戳与时间戳随变量的 ValueChanged 更新
    /// </summary>
    public class TagViewModel : BaseCustomDataGridRow
    {
        private ITag _tag;
        private int _dataType;
        private string _dataTypeText;
        private string _unit;
        private string _digits = "N/A";
        private string _maxValue = "N/A";
        private string _minValue = "N/A";
        private string _initValue;
        private bool _isSaveInitValue;
        private string _extendedDomain;
        private string _description;
        private object _value;
        private string _dataQuality;
        private DateTime _timeStamp;
        private bool _isSysTag;
        private bool _isReadOnly;

        /// <summary>
        /// 是否第一次加载（字段由变量填入时为 true）
        /// </summary>
        public bool FirstLoad = false;

        protected override bool IsModelMap { get; set; }

        public TagViewModel(ITag tag)
        {
            _tag = tag;
            Model = tag;
            _tag.ValueChanged += Tag_ValueChanged;
        }

        /// <summary>
        /// 数据类型序号与名称
        /// </summary>
        public Dictionary<int, string> DicDataType { get; } = EnumHelper.ConvertEnumToDictionary<TagDataType, int, string>();

        /// <summary>
        /// 质量戳与名称
        /// </summary>
        public Dictionary<int, string> DataQualityDic { get; } = EnumHelper.ConvertEnumToDictionary<DataQuality, int, string>();

        [CustomDatagridCol(ColumnType.Text, "变量", "Name")]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        public int DataType
        {
            get { return _dataType; }
            set { _dataType = value; OnPropertyChanged("DataType"); }
        }

        [CustomDatagridCol(ColumnType.Text, "数据类型", "DataTypeText")]
        public string DataTypeText
        {
            get { return _dataTypeText; }
            set { _dataTypeText = value; OnPropertyChanged("DataTypeText"); }
        }

        [CustomDatagridCol(ColumnType.Text, "值", "Value")]
        public object Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); }
        }

        [CustomDatagridCol(ColumnType.Text, "质量戳", "DataQuality")]
        public string DataQuality
        {
            get { return _dataQuality; }
            set { _dataQuality = value; OnPropertyChanged("DataQuality"); }
        }

        [CustomDatagridCol(ColumnType.Text, "时间戳", "TimeStamp")]
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; OnPropertyChanged("TimeStamp"); }
        }

        [CustomDatagridCol(ColumnType.Text, "初始值", "InitValue")]
        public string InitValue
        {
            get { return _initValue; }
            set { _initValue = value; OnPropertyChanged("InitValue"); }
        }

        [CustomDatagridCol(ColumnType.CheckBox, "保存初始值", "IsSaveInitValue")]
        public bool IsSaveInitValue
        {
            get { return _isSaveInitValue; }
            set { _isSaveInitValue = value; OnPropertyChanged("IsSaveInitValue"); }
        }

        [CustomDatagridCol(ColumnType.Text, "最小值", "MinValue")]
        public string MinValue
        {
            get { return _minValue; }
            set { _minValue = value; OnPropertyChanged("MinValue"); }
        }

        [CustomDatagridCol(ColumnType.Text, "最大值", "MaxValue")]
        public string MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; OnPropertyChanged("MaxValue"); }
        }

        [CustomDatagridCol(ColumnType.Text, "小数位", "Digits")]
        public string Digits
        {
            get { return _digits; }
            set { _digits = value; OnPropertyChanged("Digits"); }
        }

        [CustomDatagridCol(ColumnType.Text, "单位", "Unit")]
        public string Unit
        {
            get { return _unit; }
            set { _unit = value; OnPropertyChanged("Unit"); }
        }

        [CustomDatagridCol(ColumnType.Text, "扩展域", "ExtendedDomain")]
        public string ExtendedDomain
        {
            get { return _extendedDomain; }
            set { _extendedDomain = value; OnPropertyChanged("ExtendedDomain"); }
        }

        [CustomDatagridCol(ColumnType.Text, "描述", "Description", WithType = DataGridLengthUnitType.Auto)]
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        public bool IsSysTag
        {
            get { return _isSysTag; }
            set { _isSysTag = value; OnPropertyChanged("IsSysTag"); }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { _isReadOnly = value; OnPropertyChanged("IsReadOnly"); }
        }

        /// <summary>
        /// Runs on the thread that changed the tag; bindings marshal the property change.
        /// </summary>
        private void Tag_ValueChanged(object sender, TagChangedEventArgs e)
        {
            var tag = (ITag)sender;
            Value = tag.Value;
            TimeStamp = tag.TimeStamp;
            DataQuality = DataQualityDic.TryGetValue(tag.QualityStamp, out string quality) ? quality : tag.QualityStamp.ToString();
        }

        public override void LoadModel()
        {
        }

        /// <summary>
        /// 运行时变量表只读
        /// </summary>
        public override void SaveModel()
        {
        }

        public override void Dispose()
        {
            if (_tag != null)
            {
                _tag.ValueChanged -= Tag_ValueChanged;
                _tag = null;
            }
            base.Dispose();
        }
    }
}
