using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.EventBus.Interface
{
    /// <summary>
    /// 事件描述：模块名与事件名一起标识一个事件
    /// </summary>
    public interface IEventInfo
    {
        string ModuleName { get; set; }

        string EventName { get; set; }

        /// <summary>
        /// 模块显示名
        /// </summary>
        string DisplayModuleName { get; set; }

        /// <summary>
        /// 事件来源，空为本机
        /// </summary>
        string EventSource { get; set; }

        /// <summary>
        /// 事件参数过滤类型，"Common" 表示通用过滤
        /// </summary>
        string FilterType { get; set; }

        /// <summary>
        /// 过滤界面类型，"Common" 或 "类型,程序集.dll"
        /// </summary>
        string FilterDevType { get; set; }

        /// <summary>
        /// 可作为事件源的对象类型
        /// </summary>
        List<Type> SourceType { get; set; }
    }
}
