/*
 * Event data carrying a single boolean dialog result, fixed at construction because its setter is
 * private.
 */
using System;

namespace ZALVIRIO.SCADA.UICommon.WindowManage.Interface
{
    public class DialogResultEventArgs : EventArgs
    {
        public bool DialogResult { get; private set; }
        public DialogResultEventArgs(bool dialogResult)
        {
            DialogResult = dialogResult;
        }
    }
}
