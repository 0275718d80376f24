/*
 * An attribute allowed once per property that tells the automatic UI how to show that property:
 * its label and language key, group, order, icon, binding paths that drive enabled state and
 * visibility, an options source with its display and value paths, grid spans, string format,
 * maximum length, and the StringType flags that restrict input. Only DisplayName can be set
 * through a constructor; every other setting is given as a named property. IsRequire is computed
 * from StringType and not stored. EnumDisplayAttribute gives each StringType flag its label.
 */
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using System;

namespace ZALVIRIO.SCADA.UICommon.AutoUI
{
    /// <summary>
    /// 自动化UI显示属性（字符串属性显示）
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class AutoViewPropertyAttribute : Attribute
    {
        private object _icon;
        /// <summary>
        ///  标题
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// 语源标识
        /// </summary>
        public string LanguageSourceKey { get; set; }
        /// <summary>
        /// 标题组
        /// </summary>
        public string TitleGroup { get; set; }
        /// <summary>
        /// 是否密码（加密）
        /// </summary>
        public bool IsPassWord { get; set; }
        /// <summary>
        /// 水印
        /// </summary>
        public string WaterMark { get; set; }
        /// <summary>
        /// 显示顺序
        /// </summary>
        public int DisplayIndex { get; set; }
        /// <summary>
        /// 图标图片
        /// </summary>
        public object Icon
        {
            // Icon is typed object and is stored exactly as given, with no conversion or check.
            get { return _icon; }
            set
            {
                _icon = value;
            }
        }
        /// <summary>
        /// 是否能编辑属性，绑定
        /// </summary>
        public string IsEnableBinding { get; set; }
        /// <summary>
        ///  显示属性绑定
        /// </summary>
        public string VisibilityBinding { get; set; }
        /// <summary>
        /// 属性是否只读
        /// </summary>
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// 字符串格式，主要用于显示
        /// </summary>
        public string StringFormat { get; set; }
        /// <summary>
        /// 普通的命令绑定路径，当该属性的类型为命令时，该属性有效
        /// </summary>
        public string CommandBindingPath { get; set; }
        /// <summary>
        /// 限定的属性，限定集合，一般为Enum用
        /// 若设置这个属性优先级最高
        /// </summary>
        public string OptionItemsSource { get; set; }
        /// <summary>
        /// 限定显示路径
        /// </summary>
        public string DisplayMemberPath { get; set; }
        /// <summary>
        /// 所选择路径
        /// </summary>
        public string SelectedValuePath { get; set; }
        /// <summary>
        /// 跨行数  ---wpf代码生成
        /// </summary>
        public int RowSpan { get; set; } = 1;
        /// <summary>
        /// 跨列数
        /// </summary>
        public int ColumnSpan { get; set; } = 1;
        /// <summary>
        /// 默认为1，在Group中按横向方向的列平均分配--wpf代码生成
        /// </summary>
        public int InnerColumn { get; set; } = 1;
        /// <summary>
        /// Enabled unless set otherwise; this is a fixed value, separate from the IsEnableBinding
        /// path.
        /// </summary>
        public bool IsEnable { get; set; } = true;
         
        /// <summary>
        /// 最大的字符长度
        /// </summary>
        public int MaxStringLength { get; set; } = int.MaxValue;

        /// <summary>
        /// Leaves DisplayName null, as when the attribute is written without arguments.
        /// </summary>
        public AutoViewPropertyAttribute() { }
        public AutoViewPropertyAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        /// <summary>
        /// Untyped and without a default, so it stays null unless set.
        /// </summary>
        public object Source { get; set; }
        /// <summary>
        /// 是否必须
        /// </summary>
        public bool IsRequire
        {
            get
            {
                // True whenever StringType contains the IsNotNullOrEmpty flag, including when it is
                // combined with another flag, for example IsNotNullOrEmpty | IsInt.
                return (StringType & StringType.IsNotNullOrEmpty) == StringType.IsNotNullOrEmpty;
            }
        }

        /// <summary>
        /// 字符串类型
        /// </summary>
        public StringType StringType { get; set; }

        /// <summary>
        /// Typed object, so any text or content can be supplied; null when unset.
        /// </summary>
        public object ToolTip { get; set; }
    }

    /// <summary>
    /// 枚举显示文本
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDisplayAttribute : Attribute
    {
        /// <summary>
        /// The label is fixed at construction because Display has a private setter.
        /// </summary>
        public EnumDisplayAttribute(string displayStr)
        {
            Display = displayStr;
        }

        public string Display { get; private set; }
    }

    /// <summary>
    /// Each member except None is a distinct power of two from 0x1 to 0x40000, so flags combine
    /// with |; for example IsNotNullOrEmpty | IsInt gives 0x5, and a test such as IsRequire masks
    /// with &amp; rather than comparing for equality.
    /// </summary>
    [Flags]
    public enum StringType
    {
        /// <summary>
        /// None is 0 and carries no flag; with it IsRequire computes 0 &amp; 0x1 = 0 and returns
        /// false.
        /// </summary>
        [EnumDisplay("无限制")]
        None = 0,
        [EnumDisplay("不为空")]
        IsNotNullOrEmpty = 0x1,
        [EnumDisplay("数值类型")]
        IsNumeric = 0x2,
        [EnumDisplay("整数类型")]
        IsInt = 0x4,
        [EnumDisplay("电话号码")]
        IsTel = 0x8,
        [EnumDisplay("电子邮箱")]
        IsEmail = 0x10,
        [EnumDisplay("IP地址")]
        IsIP = 0x20,
        [EnumDisplay("端口")]
        IsPort = 0x40,
        [EnumDisplay("全是中文")]
        IsChineseChar = 0x80,
        [EnumDisplay("含有中文")]
        IsContainChineseChar = 0x100,
        [EnumDisplay("不含中文")]
        IsNoChineseChar = 0x200,
        [EnumDisplay("身份证号")]
        IsIDCard = 0x400,
        [EnumDisplay("日期")]
        IsDateTime = 0x800,
        [EnumDisplay("文件")]
        IsFilePath = 0x1000,
        [EnumDisplay("目录")]
        IsFolder = 0x2000,
        [EnumDisplay("串口")]
        IsComPort = 0x4000,
        [EnumDisplay("网卡")]
        IsNetCard = 0x8000,
        [EnumDisplay("限定的")]
        IsLimited = 0x10000,
        [EnumDisplay("打印机")]
        IsPrinter = 0x20000,
        [EnumDisplay("波特率")]
        IsBaudRate = 0x40000,
    }
}
