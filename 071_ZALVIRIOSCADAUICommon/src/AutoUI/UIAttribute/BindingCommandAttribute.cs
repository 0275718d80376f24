using System;

namespace ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute
{
    /// <summary>
    /// 限定特性（对所有的对象)
    /// 普通属性使用限定属性时，也会生效
    /// </summary>
    public class LimitativeAttribute : Attribute
    {
        /// <summary>
        /// Marks a property as chosen from a restricted set; it also applies to ordinary
        /// properties.
        /// </summary>
        public LimitativeAttribute()
        {
        }
        public LimitativeAttribute(string commandName)
        {
            CommandName = commandName;
        }
        /// <summary>
        /// 选项类型
        /// </summary>
        public string ItemsSource
        {
            get; set;
        }

        /// <summary>
        /// 命令
        /// </summary>
        public string CommandName
        {
            get; set;
        }
        /// <summary>
        /// 显示路径
        /// </summary>
        public string DisplayNamePath { get; set; }
        /// <summary>
        /// 选中的路径
        /// </summary>
        public string SelectedValuePath { get; internal set; }

        /// <summary>
        /// 能否编辑限定属性中的值
        /// </summary>
        public bool CanEdit { get; set; }
    }

    /// <summary>
    /// 限定类型
    /// </summary>
    public enum LimitativeType
    {
        /// <summary>
        /// 串口
        /// </summary>
        COM = 1,
        /// <summary>
        /// 打印机
        /// </summary>
        Printer = 2,
        /// <summary>
        /// 网卡
        /// </summary>
        NetworkCard = 3,
        /// <summary>
        /// 波特率
        /// </summary>
        BaudRateSelector = 4,
        /// <summary>
        /// 自定义
        /// </summary>
        UserDefine = 5,
    }
}
