/*
 * Exposes the IO module's devices and tags as commands, all resolved through the DAQManager given
 * at construction. Device commands find a device by full name and wrap its boolean outcome in an
 * InvokeMessage through Result, so a missing device and a failed call give the same failure
 * message. Read commands build status rows or JSON objects from the live devices and tags. The
 * network-service methods work on the per-service IO copy groups held by the parent IOLinkServer
 * and pass most of the tree work to TagCommand.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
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
            // Scans all devices linearly on each call. A null manager also yields null.
            return _daqManager?.Devices.Values.FirstOrDefault(d => d.FullName == id);
        }

        public InvokeMessage StartDevice(string deviceFullName)
        {
            var device = GetDevcieById(deviceFullName);
            // The && short-circuits, so Start is never called on a null device, and a missing
            // device reports failure.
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
            // Start runs only when Stop returned true, so a failed Stop reports failure without a
            // Start attempt.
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
            // With no manager the result is an empty list. Status enums are cast to byte, and
            // ChannelInfo stays null unless the controller's session is a Channel.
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
        /// 按全名读变量：每个变量一个 JSON 对象，Key 为全名，另有其值、工程值、质量戳、时间戳与写入状态；没有的变量为null
        /// </summary>
        public List<object> ReadIOTags(List<string> tagFullNames)
        {
            // The lookup table is rebuilt from every device on each call. Full names must be
            // unique across devices, since ToDictionary throws on a repeated key.
            var tags = _daqManager?.Devices.Values.SelectMany(d => d.IoTags).ToDictionary(t => t.FullName) ?? new Dictionary<string, IIOTag>();
            // The result keeps the order and count of the requested names, with null in the slot
            // of each unknown name. A null list gives an empty result.
            return (tagFullNames ?? new List<string>()).Select(n => tags.TryGetValue(n, out var tag)
                ? JObject.FromObject(new { Key = n, tag.Value, tag.EngineerValue, tag.QualityStamp, tag.TimeStamp, tag.WriteValueStatus }) : null).ToList<object>();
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
            // Services are tried in dictionary order and the first match wins, so a path present
            // under two services resolves to whichever comes first.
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
        /// 服务的IO变量副本组（服务名下的"IO"组，其下按设备全名分组），没有时为null
        /// </summary>
        public ZALVIRIO.SCADA.Tag.TagGroup GetNetIOTagGroup(string serviceName)
        {
            var groups = (_daqManager?.Parent as IOLinkServer)?.NetServiceIOGroups;
            // The null check on serviceName is needed because TryGetValue throws on a null key.
            // The first child group is taken as the IO copy group.
            return groups != null && serviceName != null && groups.TryGetValue(serviceName, out var group) ? group.TagGroups.FirstOrDefault() : null;
        }

        /// <summary>
        /// 本工程所选设备组或设备（全名，如"IO"、"IO.组1"、"IO.组1.设备1"）的变量，按设备全名分组写成模块根组"IO"的JSON
        /// </summary>
        public string GetNetServiceModuleStr(string serviceName, List<string> groups)
        {
            // The root is named after the manager, with one subgroup for each name segment of a
            // device after the first. For "IO.组1.设备1", the segments 组1 and 设备1 become nested
            // groups under it.
            var module = new ZALVIRIO.SCADA.Tag.TagGroup { Name = _daqManager.Name };
            foreach (var device in _daqManager.Devices)
            {
                var group = module;
                foreach (var name in device.FullName.Split('.').Skip(1))
                {
                    // A null result from the indexer is taken as no group of that name, and the
                    // group is then created, so devices that share a prefix share groups.
                    var next = group.TagGroups[name];
                    if (next == null)
                    {
                        group.TagGroups.Add(next = new ZALVIRIO.SCADA.Tag.TagGroup { Name = name });
                    }
                    group = next;
                }
                // The tags pass through JSON and back, so the module holds deserialized objects
                // rather than the devices' live tag instances.
                group.Tags.AddRange(JsonHelper.JsonDeserialize<List<IIOTag>>(JsonHelper.TransferObjectJsonSerialize(device.IoTags, true)));
            }
            return ZALVIRIO.SCADA.Tag.TagCommand.ServiceModuleStr(module, groups);
        }

        /// <summary>
        /// 服务所选分组（远程全名；为空时全部）的副本变量全名，addServiceName时前加服务名
        /// </summary>
        public List<string> GetNetServiceTagNames(string serviceName, List<string> groups, bool addServiceName)
        {
            return ZALVIRIO.SCADA.Tag.TagCommand.ServiceTagNames(GetNetIOTagGroup(serviceName), serviceName, groups, addServiceName);
        }

        public bool AddServiceModuleGroup(string serviceName, string group)
        {
            return ZALVIRIO.SCADA.Tag.TagCommand.AddServiceGroup((_daqManager?.Parent as IOLinkServer)?.NetServiceIOGroups, serviceName, group);
        }

        public bool DeleteServiceModuleGroup(string serviceName, List<string> groups)
        {
            return ZALVIRIO.SCADA.Tag.TagCommand.DeleteServiceGroups((_daqManager?.Parent as IOLinkServer)?.NetServiceIOGroups, serviceName, groups);
        }

        public List<string> GetNetServiceGroups(string serviceName, bool addServiceName = false)
        {
            return ZALVIRIO.SCADA.Tag.TagCommand.ServiceGroups(GetNetIOTagGroup(serviceName), serviceName, addServiceName);
        }

        private static IIOTag FindTag(ZALVIRIO.SCADA.Tag.TagGroup group, string path)
        {
            // A tag matches on its full name or on the group name joined to the tag name; for
            // example, tag T1 in group Dev1 matches "Dev1.T1". Only IIOTag entries are considered.
            var direct = group.Tags.OfType<IIOTag>().FirstOrDefault(t => t.FullName == path || group.Name + "." + t.Name == path);
            // The search is depth-first: a group's own tags are checked before any subgroup is
            // searched.
            return direct ?? group.TagGroups.Select(g => FindTag(g, path)).FirstOrDefault(t => t != null);
        }

        private static InvokeMessage Result(bool success, string target)
        {
            return new InvokeMessage { IsSuccess = success, ErrorMsg = success ? null : "操作失败：" + target };
        }
    }
}
