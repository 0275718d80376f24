/*
 * Turns a list of devices and their group paths into a device tree and a per-device tag list for
 * display. The constructor builds a display path from each device's group and name. It hands those
 * paths, with the group paths, to IoTree, adds each device as a leaf and selects the first
 * device's node. ChangeSelectDevice is then called with a selected node's full path: it disposes
 * the previous tag view models and fills IOTags and DeviceStatus from the device whose display
 * path matches. SynDeviceStatus re-reads the status of that same device, and both places replace a
 * leading "IO" segment with "设备集合" so their paths match the ones IoTree builds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Channel;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.Runner.Resources;

namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    public class IOViewModel : NotifyPropertyChanged, IDisposable
    {
        private List<string> _deviceNameList = new List<string>();
        private string _deviceStatus;
        private ObservableCollection<IOTagViewModel> _ioTags;
        /// <summary>
        /// Device last matched by ChangeSelectDevice; while it is null, SynDeviceStatus sets an
        /// empty status.
        /// </summary>
        private BaseDevice _device;

        /// <summary>
        /// 可视割
        /// </summary>
        public Visibility Visibity { get; set; }
        /// <summary>
        /// IO树信息
        /// </summary>
        public IoTree Trees { get; set; }
        /// <summary>
        /// 选择的对象信息
        /// </summary>
        public string DeviceStatus {
            get { return _deviceStatus; }
            set
            {
                if (_deviceStatus != value)
                {
                    _deviceStatus = value;
                    OnPropertyChanged("DeviceStatus");
                }
            }
        }

        /// <summary>
        /// Stays null when the constructor returns early on empty input.
        /// </summary>
        private List<BaseDevice> _devicesList;
        /// <summary>
        /// IoTag集合（选择时变化）
        /// </summary>
        public ObservableCollection<IOTagViewModel> IOTags
        {
            // Created on first read, so reads of IOTags never return null, even after the setter
            // was given null.
            get { return _ioTags ?? (_ioTags = new ObservableCollection<IOTagViewModel>()); }
            set
            {

                _ioTags = value;
                OnPropertyChanged("IOTags");
            }
        }

        public IOViewModel(List<string> groupNames,List<BaseDevice> devices)
        {
            if(devices == null || devices.Count <= 0) return;      //从页面配置文件中读取得到设备，如果为null则等待后续操作添加设备
            if(groupNames == null || groupNames.Count <= 0) return;//从页面配置文件中读取得到设备层次结构，如果为null则等待后续操作添加设备

            _devicesList = devices;

            List<string> groupName = new List<string>();
            foreach (var dev in devices)
            {
                // Example: group "IO.Line1" and name "Pump" give "IO.Line1.Pump", which becomes
                // "设备集合.Line1.Pump"; Substring(2) keeps the dot after "IO".
                var str = dev.DeviceGroupName + "." + dev.Name;
                str = str.StartsWith("IO.") ? "设备集合" + str.Substring(2) : str;
                groupName.Add(str);
            }

            Trees = new IoTree(groupNames, groupName); //groupNames 从页面的配置文件中读取到的树层次结构

            for (int i = 0; i < devices.Count; i++) //把页面配置文件中读取到的设备显示到主界面左侧树图中
            {
                // groupName[i] was built from devices[i], so the two lists stay index-aligned
                // here.
                Trees.AddTreeNode(groupName[i], devices[i]);
            }

            if(devices.Count>0) //如果设备结合的个数>0 选中根节点
            {
                // Only the leading "IO" is swapped, as for the paths used to build the tree.
                var lastGroupName = groupName[0];
                // Splitting on '.' gives the segment list the tree search walks level by level; a
                // null result is ignored by the selection call.
                var lastTreeNode = Trees.GetTreeNodeWithFullPathNameToRoot(Trees.TreeViewNodes, lastGroupName.Split('.'), 0);
                Trees.ChangeTreeViewSelectedItemToNewTreeNode(lastTreeNode, true);
            }          
        }

        /// <summary>
        /// 切换树节点后 变化的信息
        /// </summary>
        /// <param name="fullPathName"></param>
        public void ChangeSelectDevice(string fullPathName)
        {
            // Each old tag view model is disposed before it leaves the collection.
            foreach (var item in IOTags)
            {
                item.Dispose();
            }
            IOTags.Clear();

            foreach (var device in _devicesList)
            {
                var str = "";
                // An exact "IO" group becomes "设备集合", so a device in it matches the path
                // "设备集合.Name" that the constructor built.
                if (device.DeviceGroupName == "IO")
                {
                    str = device.DeviceGroupName.Replace("IO", "设备集合");
                }
                else
                {
                    str = device.DeviceGroupName.StartsWith("IO.") ? "设备集合" + device.DeviceGroupName.Substring(2) : device.DeviceGroupName;
                }

                // Only the first device whose path matches is used; if none matches, IOTags stays
                // empty while DeviceStatus and _device keep their earlier values.
                if(str + "." + device.Name == fullPathName)
                {
                    DeviceStatus = GetFormatDeviceStatus(device);
                    _device = device;
                    for (int i = 0; i < device.IoTags.Count; i++)         //根据选择的层次来显示IO信息
                    {
                        IOTags.Add(new IOTagViewModel(device.IoTags[i]));
                    }
                    return;
                }

            }
        }

        private string GetFormatDeviceStatus(BaseDevice device)
        {
            if (device == null) return string.Empty;
            // {1,-12} and {2,-15} left-align the two statuses in 12- and 15-character fields,
            // padding shorter texts with spaces so the parts line up.
            var str = string.Format("{0}{1,-12}通讯状态: {2,-15}", Resource.DeviceStatus1, device.DeviceStatus, device.ChannelStatus);
            // The controller session's position in RuntimeChannels picks the configured channel at
            // the same position in Channels; when the session isn't found the index is -1 and no
            // channel text is added.
            var index = device.RuntimeChannels.IndexOf(device.IOController?.Session);
            if (index >= 0 && device.Channels.Count > index)
            {
                var chl = device.Channels[index];
                str += "通道: " + chl.Name;
                // Virtual channels show only their name; others also show their shared key in
                // parentheses.
                if (!(chl is VirtualChannel))
                    str += "(" + chl.SharedKey() + ")";
            }
            return str;
        }

        public void SynDeviceStatus()
        {
            DeviceStatus = GetFormatDeviceStatus(_device);
        }

        #region Dispose

        /// <summary>
        /// Clears rather than replacing the collection, so bound views keep the same instance.
        /// </summary>
        public void Dispose()
        { foreach (var item in IOTags)
            {
                item.Dispose();
            }

            IOTags.Clear();
        }

        #endregion


    }

    /// <summary>
    /// This attribute gives a hint for Resharper that some type of string has to correspond to a property name
    /// of the type / interface containing claiming this attribute, or the base type of it.
    /// </summary>
    /// <remarks>
    /// It is like obtaining a PropertyInfo from typeof(TSource).GetProperty(propertyName);
    /// </remarks>
    internal class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }
    }
}
