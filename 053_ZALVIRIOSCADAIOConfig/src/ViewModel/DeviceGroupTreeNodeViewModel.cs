/*
 * Wraps either the DAQ manager or a single device group as a device-tree node. IsModelMap defaults
 * to true. Otherwise it reuses the base node's construction.
 */
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class DeviceGroupTreeNodeViewModel : DeviceTreeNodeViewModel
    {
        /// <summary>
        /// model 转换器
        /// </summary>
        protected override bool IsModelMap
        {
            get; set;
        } = true;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dAQManager"></param>
        public DeviceGroupTreeNodeViewModel(IOCore.DAQManager dAQManager) : base(dAQManager)
        {
            // These repeat the base constructor's assignments, so DAQManager and Model both refer
            // to the same manager object.
            DAQManager = dAQManager;
            Model = dAQManager;
        }

        /// <summary>
        /// Model为DeviceGroup的构造函数。
        /// </summary>
        /// <param name="deviceGroup"></param>
        public DeviceGroupTreeNodeViewModel(DeviceGroup deviceGroup) : base(deviceGroup)
        {
        }
    }
}
