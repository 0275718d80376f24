using System;
using System.Windows;

namespace ZALVIRIO.SCADA.UICommon.WindowManage.Interface
{
    /// <summary>
    /// 消息显示
    /// </summary>
    public interface IMessageDisplay
    {
        /// <summary>
        ///  显示异常
        /// </summary>
        /// <param name="ex">异常信息</param>
        void ShowException(Exception ex, string message = null);

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="message">消息</param>
        void ShowMessage(string message, string caption = null);

        /// <summary>
        /// Returns true when the user confirms.
        /// </summary>
        bool AskQuestion(string question, string caption = null);
    }
}
