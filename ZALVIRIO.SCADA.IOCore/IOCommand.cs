using System.Linq;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IOCore
{
    /// <summary>
    /// IO模块的命令对象
    /// </summary>
    public class IOCommand : BaseObject, IBaseCommand
    {
        private readonly DAQManager _daqManager;

        public IOCommand(DAQManager daqManager)
        {
            _daqManager = daqManager;
            Name = "IOCommand";
        }

        /// <summary>
        /// 按设备全名（变量浏览器给出的路径，如"IO.Dev1"）取设备，没有时为null
        /// </summary>
        public BaseDevice GetDevcieById(string id)
        {
            return _daqManager?.Devices.Values.FirstOrDefault(d => d.FullName == id);
        }
    }
}
