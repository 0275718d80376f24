using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// Python 脚本帮助类
    /// </summary>
    public static class PythonScriptHelper
    {
        /// <summary>
        /// 脚本编辑器打开时为 true
        /// </summary>
        public static bool IsScriptEditMode { get; set; }

        /// <summary>
        /// 脚本引用 DLL 的搜索路径:程序目录
        /// </summary>
        public static List<string> GetScriptDllPath()
        {
            return new List<string> { AppDomain.CurrentDomain.BaseDirectory };
        }
    }
}
