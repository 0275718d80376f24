using System;

namespace ZALVIRIO.SCADA.EAP.Event
{
    /// <summary>
    /// EAP模块错误
    /// </summary>
    public class EapErrorEventArgs : EventArgs
    {
    }
}
