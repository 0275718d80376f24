/*
 * Carries a failed EAP command's method name, its parameters as string pairs and the error text to
 * event handlers.
 */
using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.EAP.Event
{
    /// <summary>
    /// EAP命令执行失败：方法名、参数和错误信息
    /// </summary>
    public class EapCmdEventArgs : EventArgs
    {
        public string Method { get; set; }

        public Dictionary<string, string> Paras { get; set; }

        public string ErrorMsg { get; set; }
    }
}
