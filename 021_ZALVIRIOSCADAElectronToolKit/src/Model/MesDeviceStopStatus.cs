/*
 * Holds one device's stop-status answer: whether the query succeeded, the device code, the stop
 * flag and a message.
 */
using System;

namespace ZALVIRIO.SCADA.ElectronToolKit.Model
{
    public class MesDeviceStopStatus
    {
        public bool IsSucess { get; set; }

        public String DeviceCode { get; set; }

        public bool IsStop { get; set; }
        public string Message { get; set; }
    }
}
