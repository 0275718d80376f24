namespace ZALVIRIO.SCADA.VariableBrowser
{
    using System;
    using System.Collections.Generic;
    /// <summary>
    /// Contract for variable edit dialogs. Edit loads the variable, and implementations raise
    /// FinishEdit when editing ends. Source carries the extra data needed to add a variable.
    /// </summary>
    public interface IVariableEditController
    {
        /// <summary>
        /// 编辑窗口标签内容
        /// </summary>
        string Header { get; }
        /// <summary>
        /// 变量路径
        /// </summary>
        string TagName { get; set; }
        /// <summary>
        /// 能否编辑
        /// </summary>
        bool CanEdit { get;  }
        /// <summary>
        /// 加载编辑内容
        /// </summary>
        /// <param name="path">变量路径</param>
        /// <param name="tagName">变量名称</param>
        void Edit(string path, string tagName);
        /// <summary>
        /// 添加变量 目标路径 源数据其他需要的数据
        /// </summary>
        Dictionary<string, object> Source { get; set; }
        /// <summary>
        /// 编辑工作完成
        /// </summary>
        event EventHandler FinishEdit;
    }
}
