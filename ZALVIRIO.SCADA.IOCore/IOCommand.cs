using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IOCore
{
    /// <summary>
    /// IO模块的命令对象
    /// </summary>
    public partial class IOCommand : BaseObject, IBaseCommand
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

        public InvokeMessage StartDevice(string deviceFullName)
        {
            var device = GetDevcieById(deviceFullName);
            return Result(device != null && device.Start(), deviceFullName);
        }

        public InvokeMessage StopDevice(string deviceFullName)
        {
            var device = GetDevcieById(deviceFullName);
            return Result(device != null && device.Stop(), deviceFullName);
        }

        public InvokeMessage RestartDevice(string deviceFullName)
        {
            var device = GetDevcieById(deviceFullName);
            return Result(device != null && device.Stop() && device.Start(), deviceFullName);
        }

        public InvokeMessage SwitchChannel(string deviceFullName, string channelName)
        {
            var device = GetDevcieById(deviceFullName);
            return Result(device != null && device.SwitchChannel(channelName), deviceFullName + " " + channelName);
        }

        /// <summary>
        /// 全部设备的运行状态
        /// </summary>
        public List<DeviceStatusInfo> GetAllDevicesStatuInfo()
        {
            return (_daqManager?.Devices.Values ?? new List<BaseDevice>()).Select(d => new DeviceStatusInfo
            {
                DevicePath = d.FullName,
                DeviceType = d.DeviceType,
                Enable = d.Enable,
                DeviceStatus = (byte)d.DeviceStatus,
                ChannelStatus = (byte)d.ChannelStatus,
                ChannelInfo = (d.IOController?.Session as Channel.Channel)?.SharedKey(),
                DeviceInfo = d.DeviceModels,
                TagCount = d.IoTags.Count,
                Description = d.Description
            }).ToList();
        }

        /// <summary>
        /// 按全名读变量值，没有的变量为null
        /// </summary>
        public List<object> ReadIOTags(List<string> tagFullNames)
        {
            var tags = _daqManager?.Devices.Values.SelectMany(d => d.IoTags).ToDictionary(t => t.FullName) ?? new Dictionary<string, IIOTag>();
            return (tagFullNames ?? new List<string>()).Select(n => tags.TryGetValue(n, out var tag) ? tag.Value : null).ToList();
        }

        /// <summary>
        /// 网络服务分组下的IO变量（路径为 服务名.组….变量名）
        /// </summary>
        public IIOTag GetNetServiceTag(string path)
        {
            var groups = (_daqManager?.Parent as IOLinkServer)?.NetServiceIOGroups;
            if (groups == null || string.IsNullOrEmpty(path))
            {
                return null;
            }
            foreach (var root in groups.Values)
            {
                var tag = FindTag(root, path);
                if (tag != null)
                {
                    return tag;
                }
            }
            return null;
        }

        /// <summary>
        /// 服务的IO变量组，没有时为null
        /// </summary>
        public ZALVIRIO.SCADA.Tag.TagGroup GetNetIOTagGroup(string serviceName)
        {
            var groups = (_daqManager?.Parent as IOLinkServer)?.NetServiceIOGroups;
            return groups != null && serviceName != null && groups.TryGetValue(serviceName, out var group) ? group : null;
        }

        /// <summary>
        /// 服务所选分组的变量全名，JSON数组
        /// </summary>
        public string GetNetServiceModuleStr(string serviceName, List<string> groups)
        {
            return JsonHelper.JsonSerialize(GetNetServiceTagNames(serviceName, groups, false));
        }

        /// <summary>
        /// 服务所选分组（为空时全部）的变量全名
        /// </summary>
        public List<string> GetNetServiceTagNames(string serviceName, List<string> groups, bool addServiceName)
        {
            var root = GetNetIOTagGroup(serviceName);
            if (root == null)
            {
                return new List<string>();
            }
            return root.TagGroups.Where(g => groups == null || groups.Count == 0 || groups.Contains(g.Name))
                .SelectMany(g => g.Tags.Select(t => (addServiceName ? serviceName + "." : "") + g.Name + "." + t.Name)).ToList();
        }

        public bool AddServiceModuleGroup(string serviceName, string group)
        {
            var groups = (_daqManager?.Parent as IOLinkServer)?.NetServiceIOGroups;
            if (groups == null || string.IsNullOrEmpty(serviceName) || string.IsNullOrEmpty(group))
            {
                return false;
            }
            if (!groups.TryGetValue(serviceName, out var root))
            {
                groups[serviceName] = root = new ZALVIRIO.SCADA.Tag.TagGroup { Name = serviceName };
            }
            if (root.TagGroups[group] == null)
            {
                root.TagGroups.Add(new ZALVIRIO.SCADA.Tag.TagGroup { Name = group });
            }
            return true;
        }

        public bool DeleteServiceModuleGroup(string serviceName, List<string> groups)
        {
            var root = GetNetIOTagGroup(serviceName);
            if (root == null)
            {
                return false;
            }
            foreach (var group in root.TagGroups.Where(g => groups != null && groups.Contains(g.Name)).ToList())
            {
                root.TagGroups.Remove(group);
            }
            return true;
        }

        public List<string> GetNetServiceGroups(string serviceName, bool addServiceName = false)
        {
            var root = GetNetIOTagGroup(serviceName);
            return root == null ? new List<string>() : root.TagGroups.Select(g => addServiceName ? serviceName + "." + g.Name : g.Name).ToList();
        }

        private static IIOTag FindTag(ZALVIRIO.SCADA.Tag.TagGroup group, string path)
        {
            var direct = group.Tags.OfType<IIOTag>().FirstOrDefault(t => t.FullName == path || group.Name + "." + t.Name == path);
            return direct ?? group.TagGroups.Select(g => FindTag(g, path)).FirstOrDefault(t => t != null);
        }

        private static InvokeMessage Result(bool success, string target)
        {
            return new InvokeMessage { IsSuccess = success, ErrorMsg = success ? null : "操作失败：" + target };
        }
    }
}
