/*
 * Base for SMT machines that MES can start and stop: each subclass supplies StartSMTDevice and
 * StopSMTDevice, reports success or failure through an InvokeResult, and carries the MES device ID
 * and file server settings.
 */
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.SMT
{
    /// <summary>
    /// SMT设备：MES可经远程IO开停机
    /// </summary>
    public abstract class SMTDevice : BaseDevice
    {
        /// <summary>
        /// 是否启用远程IO开停机
        /// </summary>
        public bool IsRemoteIOEnable { get; set; }

        /// <summary>
        /// 对应的MES设备ID
        /// </summary>
        public string MesDeviceId { get; set; }

        /// <summary>
        /// MES文件服务器
        /// </summary>
        public FileConfig MesFileServer { get; set; }

        public abstract InvokeResult StartSMTDevice();

        public abstract InvokeResult StopSMTDevice();
    }
}
