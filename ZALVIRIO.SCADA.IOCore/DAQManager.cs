/*
 * Holds the project's IO devices under the fixed name "IO" and answers the object-collection
 * lookups by delegating to Devices. Start and Stop simply forward to every device in turn.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IOCore
{
    /// <summary>
    /// 设备管理：工程的全部IO设备，在对象表中名为"IO"
    /// </summary>
    public class DAQManager : BaseObjCollection<BaseDevice>
    {
        public DAQManager()
        {
            Name = "IO";
            // Devices is created with this manager as its owner.
            Devices = new ObjectCollection<DAQManager, BaseDevice>(this);
        }

        public ObjectCollection<DAQManager, BaseDevice> Devices { get; set; }

        /// <summary>
        /// 设备组（首项为根组 "IO"）
        /// </summary>
        public List<DeviceGroupName> DeviceGroupNames { get; set; } = new List<DeviceGroupName>();

        /// <summary>
        /// 各网络服务的IO变量副本组（键为服务名，其下"IO"组）
        /// </summary>
        public Dictionary<string, ZALVIRIO.SCADA.Tag.TagGroup> NetServiceIOGroups { get; } = new Dictionary<string, ZALVIRIO.SCADA.Tag.TagGroup>();

        /// <summary>
        /// 启动每个启用的设备的采集循环
        /// </summary>
        public void Start()
        {
            // Iterates over a snapshot, so adding or removing devices during the loop does not
            // break enumeration.
            foreach (var device in Devices.ToList())
            {
                device.Start();
            }
        }

        public void Stop()
        {
            foreach (var device in Devices.ToList())
            {
                device.Stop();
            }
        }

        /// <summary>
        /// "IO" whatever holds it, so the devices are named "IO.&lt;设备名&gt;"
        /// </summary>
        public override string FullName
        {
            get { return Name; }
        }

        public override BaseDevice this[string name]
        {
            // Name lookups go straight to Devices; device groups are not searched.
            get { return Devices[name]; }
        }

        public override List<string> GetKeys()
        {
            return Devices.Keys;
        }

        public override List<BaseDevice> GetValues()
        {
            return Devices.Values;
        }

        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            // Only device names are checked and the parent argument is ignored; a name counts as
            // free when the lookup returns null.
            return Devices[name] == null;
        }
    }
}
