/*
 * Presents one gateway IO tag as a row of a custom data grid, where each property marked with
 * CustomDatagridCol becomes a column. The constructor copies the tag's configuration from the
 * IIOTag: name, data type, address, read/write mode, linked tag and description. Live data arrives
 * later as property-name/value pairs through SetIOPropertyValue. That method turns numeric quality
 * and write-status codes into text through two static lookup tables built from the enums. The
 * Value column is a button: for tags that are not read-only it opens a write dialog and passes the
 * entered value to the owning GatewayIOViewModel. LoadModel and SaveModel do nothing, so the row
 * keeps no model state beyond IOTag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.Runner;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;


namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    /// <summary>
    /// 链接数据节点
    /// </summary>
    public class GatewayIOItemViewModel :BaseCustomDataGridRow, IDisposable
    {
        /// <summary>
        /// Maps the integer value of each DataQuality member to a string produced by EnumHelper. It
        /// is built once and shared by every row, and it is used to turn QualityStamp codes into
        /// display text.
        /// </summary>
        public static Dictionary<int, string> DataQualityDic { get; set; } =
            EnumHelper.ConvertEnumToDictionary<DataQuality, int, string>();

        /// <summary>
        /// Same kind of table for WriteValueStatus codes, used by the WriteValueStatus case of
        /// SetIOPropertyValue.
        /// </summary>
        public static Dictionary<int, string> WriteStatusDic { get; set; } =
           EnumHelper.ConvertEnumToDictionary<WriteValueStatus, int, string>();

        /// <summary>
        /// Owning view model that receives values written through the Value button. When it is
        /// null, a confirmed write is silently dropped.
        /// </summary>
        private readonly GatewayIOViewModel _deviceViewModel;

        /// <summary>
        /// Source tag. Init reads its configuration, and ValueButtonCommand writes its Value before
        /// showing the dialog.
        /// </summary>
        internal IIOTag IOTag { get; set; }

        #region 属性
        #region 名称
        /// <summary>
        /// 名称
        /// </summary>
        private string _name = "";
        /// <summary>
        /// 名称
        /// </summary>
        [CustomDatagridCol(default(ColumnType), "名称", "Name")]
        public override string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        #endregion

        #region 数据类型

        private DataType _dataType;

        /// <summary>
        /// 标签数据类型
        /// </summary>
        [CustomDatagridCol(default(ColumnType), "数据类型", "DataType")]
        public DataType DataType
        {
            get => _dataType;
            set
            {
                if (_dataType != value)
                {
                    _dataType = value;
                    OnPropertyChanged("DataType");
                }
            }
        }
        #endregion

        #region 地址
        /// <summary>
        /// 地址
        /// </summary>
        private string _address;
        /// <summary>
        /// 地址
        /// </summary>
        [CustomDatagridCol(default(ColumnType), "地址", "Address")]
        public string Address
        {
            get => _address;
            // Unlike Name, this setter raises PropertyChanged even when the value is unchanged.
            // ReadWriteMode, TagPath and TimeStamp behave the same way.
            set
            {
                _address = value;
                OnPropertyChanged("Address");
            }
        }
        #endregion

        #region 读写类型
        /// <summary>
        /// 读写类型
        /// </summary>
        private ReadWriteMode _readWriteMode;
        /// <summary>
        /// 读写类型
        /// </summary>
        [CustomDatagridCol(default(ColumnType), "读写类型", "ReadWriteMode")]
        public ReadWriteMode ReadWriteMode
        {
            get => _readWriteMode;
            set
            {
                _readWriteMode = value;
                OnPropertyChanged("ReadWriteMode");
            }
        }
        #endregion

        #region 标记路径
        /// <summary>
        /// 路径
        /// </summary>
        private string _tagPath;
        /// <summary>
        /// 关联路劲
        /// </summary>
        [CustomDatagridCol(default(ColumnType), "关联变量", "TagPath")]
        public string TagPath
        {
            get => _tagPath;
            set
            {
                _tagPath = value;
                OnPropertyChanged("TagPath");
            }
        }
        #endregion

        /// <summary>
        /// 变量值
        /// </summary>
        private object _value;
        /// <summary>
        /// 变量值
        /// </summary>
        [CustomDatagridCol(ColumnType.BUTTON, "变量值", "Value", 
                ButtonCommandSource = "ValueButtonUICommand")]
        public object Value
        {
            get
            {
                // A DateTime is returned as its ToString text for the grid. Reading Value for a
                // DateTime tag therefore yields a string, while the field keeps the DateTime.
                if (_value is DateTime)
                {
                    return _value.ToString();
                }
                else
                    return _value;
            }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// 工程值
        /// </summary>
        private object _engineerValue;
        /// <summary>
        /// 工程值
        /// </summary>
        [CustomDatagridCol(default(ColumnType), "工程值", "EngineerValue")]
        public object EngineerValue
        {
            get => _engineerValue;
            set
            {
                // Because the field is typed object, != compares references. A freshly boxed value
                // equal to the current one still counts as a change and raises PropertyChanged.
                if (_engineerValue != value)
                {
                    _engineerValue = value;
                    OnPropertyChanged("EngineerValue");
                }
            }
        }

        /// <summary>
        /// 质量戳
        /// </summary>
        private string _dataQuality;
        /// <summary>
        /// 质量戳
        /// </summary>
        [CustomDatagridCol(default(ColumnType), "质量戳", "DataQuality")]
        public string DataQuality
        {
            get => _dataQuality;
            set
            {
                if (_dataQuality != value)
                {
                    _dataQuality = value;
                    OnPropertyChanged("DataQuality");
                }
            }
        }

        /// <summary>
        /// 时间戳
        /// </summary>
        private DateTime _timeStamp;
        /// <summary>
        /// 时间戳
        /// </summary>
        [CustomDatagridCol(default(ColumnType), "时间戳", "TimeStamp")]
        public DateTime TimeStamp
        {
            get => _timeStamp;
            set
            {
                _timeStamp = value;
                OnPropertyChanged("TimeStamp");
            }
        }

        /// <summary>
        /// 写入时状态
        /// </summary>
        private string _writeValueStatus;
        /// <summary>
        /// 写入时状态
        /// </summary>
        [CustomDatagridCol(default(ColumnType), "写入值状态", "WriteValueStatus")]
        public string WriteValueStatus
        {
            get => _writeValueStatus;
            set
            {
                if (_writeValueStatus != value)
                {
                    _writeValueStatus = value;
                    OnPropertyChanged("WriteValueStatus");
                }
            }
        }

        /// <summary>
        /// 描述
        /// </summary>
        private string _description = "";
        /// <summary>
        /// 描述
        /// </summary>
        
        [CustomDatagridCol(default(ColumnType), "描述", "Description", WithType = System.Windows.Controls.DataGridLengthUnitType.Auto)]
        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                    // This is the only setter that sets IsModify. Init assigns the tag's
                    // description, so the row is marked modified whenever that description differs
                    // from the initial empty string, and null counts as different.
                    IsModify = true;
                }
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="deviceIOTreeViewModel"></param>
        public GatewayIOItemViewModel(IIOTag tag, GatewayIOViewModel deviceIOTreeViewModel) 
        {
            _deviceViewModel = deviceIOTreeViewModel;
            //运行时直接初始化
            IOTag = tag;
            // Wraps ValueButtonCommand so the button in the Value column, named by
            // ButtonCommandSource, can invoke it.
            ValueButtonUICommand = new UICommand(new DelegateCommand(ValueButtonCommand));
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            Name = IOTag.Name;
            DataType = IOTag.Address.DataType;
            // Shows the address as its string form.
            Address = IOTag.Address + "";
            ReadWriteMode = IOTag.ReadWriteMode;
            TagPath = IOTag.LinkTagFullName;
            Description = IOTag.Description;
        }

        #endregion
        #region 公开方法
        /// <summary>
        /// 修改值
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public object ValueButtonCommand(params object[] parameters)
        {
            try
            {
                // Rows without a tag, and tags in Read mode, do nothing. The command returns null
                // on every path.
                if (IOTag == null || ReadWriteMode == ReadWriteMode.Read)
                    return null;

                // Seeds the tag with the row's displayed Value so the dialog can start from it.
                // For DateTime tags this is the string form returned by the getter.
                IOTag.Value = Value;
                var win = new WriteTagValueView(IOTag);
                win.Owner = Application.Current.MainWindow;
                var ret = win.ShowDialog();
                // ShowDialog returns bool?, and only an explicit true forwards the entered value.
                // The value is sent under the tag's FullName, not the row's Name.
                if (ret == true)
                {
                    var value = win.Value;
                    _deviceViewModel?.SetIOTagValue(IOTag.FullName, value);
                }
                win.Close();
            }
            catch (Exception ex)
            {
                // Failures from the dialog or the forwarded write are logged here and not
                // rethrown.
                Logger.Exception(ex);
            }
            return null;
        }

        /// <summary>
        /// 设置IO树状图IO点的值
        /// </summary>
        /// <param name="propertyName">属性名</param>
        /// <param name="value">属性值</param>
        /// <returns>是否正常设置</returns>
        public bool SetIOPropertyValue(string propertyName, object value)
        {
            // Returns false for an unknown property name or a value of an unexpected type.
            // Otherwise the matching property is updated and raises its own change notification.
            var ret = true;
            switch (propertyName)
            {
                case "LinkTagFullName":
                    TagPath = value.ToString();
                    break;
                case "Value":
                    Value = value;
                    break;
                case "EngineerValue":
                    EngineerValue = value;
                    break;
                case "QualityStamp":
                    {
                        // Quality codes must arrive as a boxed long; an int or a string returns
                        // false. The long is cast to int for the lookup: a long 5 looks up key 5.
                        // A code missing from DataQualityDic sets the text to empty and still
                        // returns true.
                        if (value is long)
                        {
                            var qualityStame = (long)value;
                            if (DataQualityDic?.ContainsKey(((int)qualityStame))==true)
                                DataQuality = DataQualityDic[(int)qualityStame];
                            else
                                DataQuality = string.Empty;
                        }
                        else
                            ret = false;
                    }
                    break;
                case "TimeStamp":
                    {
                        // Accepts either a DateTime or a string that DateTime.TryParse can read
                        // with the current culture. Anything else, including text that cannot be
                        // parsed, returns false and leaves TimeStamp unchanged.
                        if (value is DateTime)
                        {
                            var time = (DateTime)value;
                            TimeStamp = time;
                        }
                        else if (value is string)
                        {
                            var timeStr = value as string;
                            if (DateTime.TryParse(timeStr, out DateTime time))
                                TimeStamp = time;
                            else
                                ret = false;
                        }
                        else
                            ret = false;
                    }
                    break;
                case "WriteValueStatus":
                    {
                        // Works like the quality lookup but narrows with Convert.ToInt32. That
                        // call throws OverflowException for values outside the int range, where
                        // the cast in the quality case does not throw.
                        if (value is long)
                        {
                            var result = (long)value;
                            if (WriteStatusDic?.ContainsKey(Convert.ToInt32(result))==true)
                                WriteValueStatus = WriteStatusDic[Convert.ToInt32(result)];
                            else
                                WriteValueStatus = string.Empty;
                        }
                        else
                            ret = false;
                    }
                    break;
                case "Description":
                    // The value is stored through Description's setter, so a changed description
                    // marks the row modified here as well.
                    Description = value.ToString();
                    break;
                default:
                    ret = false;
                    break;
            }

            return ret;
        }
#endregion

#region 操作命令
        public UICommand ValueButtonUICommand { get; set; }
        #endregion

        public override void Dispose()
        {
            // Adds nothing to the base cleanup. IOTag and the owner reference stay assigned.
            base.Dispose();
        }

        /// <summary>
        /// IsModelMap, LoadModel and SaveModel fulfil the base row's contract but have no behaviour
        /// here.
        /// </summary>
        protected override bool IsModelMap { get; set; }
        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {
        }
    }
}
