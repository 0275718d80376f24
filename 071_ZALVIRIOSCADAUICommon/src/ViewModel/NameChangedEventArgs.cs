/*
 * Carries the old and new names raised by BaseViewModel.NameChanged; both are set once in the
 * constructor and read by handlers such as the collection's index re-keying.
 */
using System;

namespace ZALVIRIO.SCADA.UICommon.ViewModel
{
    /// <summary>
    /// 结点名称改变事件参数
    /// </summary>
    public class NameChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 旧名称
        /// </summary>
        public string OldName { get; private set; }

        /// <summary>
        /// 新名称
        /// </summary>
        public string NewName { get; private set; }

        /// <summary>
        /// OldName is null or empty when a node is named for the first time.
        /// </summary>
        public NameChangedEventArgs(string oldName, string newName)
        {
            OldName = oldName;
            NewName = newName;
        }
    }
}
