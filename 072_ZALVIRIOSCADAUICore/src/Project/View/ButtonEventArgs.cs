/*
 * Carries a module button and that module's system information as event data. The two-argument
 * constructor sets both. The parameterless constructor leaves both null until the settable
 * properties are assigned.
 */
using System;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.UICommon.Controls.Buttons;

namespace ZALVIRIO.SCADA.UICore.Project.View
{
    /// <summary>
    /// 自定义按钮事件的事件参数
    /// </summary>
    public class ButtonEventArgs:EventArgs
    {
        /// <summary>
        /// 按钮信息
        /// </summary>
        public ModuleButton Button { get; set; }

        /// <summary>
        /// 模组系统信息
        /// </summary>
        public ModuleSysInfo ModuleSysInfo { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ButtonEventArgs()
        {
        }

        ///<summary>
        /// 构造函数
        ///</summary>
        public ButtonEventArgs(ModuleButton button,ModuleSysInfo moduleSysInfo)
        {
            this.Button = button;
            this.ModuleSysInfo = moduleSysInfo;
        }
    }
}
