/*
 * Holds one node of the device hierarchy: a named group identified by its dotted full path, its
 * child groups and the devices it contains. A device itself is represented by a node with IsDevice
 * set.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class DeviceGroup
    {
        #region 构造函数

        public DeviceGroup (DAQManager dAQManager, bool isDevice=false)
        {

            DAQManager = dAQManager;
            IsDevice = isDevice;
        }

        #endregion 构造函数

        #region 属性
        public DAQManager DAQManager { get; set; }

        /// <summary>
        /// 是否是设备
        /// </summary>
        /// <value></value>
        public bool IsDevice { get; set; }

        /// <summary>
        /// Name is the last path segment, while FullName is the whole dotted path, for example
        /// Line1 and IO.Line1.
        /// </summary>
        public string Name { get; set; }
        public string FullName { get; set; }
        public List<DeviceGroup> ChildGroups { get; set; } = new List<DeviceGroup>();
        public List<BaseDevice> Devices { get; set; } = new List<BaseDevice>();

        #endregion 属性
    }
}
