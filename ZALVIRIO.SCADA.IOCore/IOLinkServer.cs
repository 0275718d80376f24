/*
 * Hosts the IO module as a runner. It loads and saves the DAQManager device table as one file,
 * links devices to it and indexes their tags at Init, and starts or stops acquisition through the
 * manager. Replacing the manager re-links its parent and rebuilds the command object, so commands
 * and the network-service groups follow the current table.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IOCore
{
    /// <summary>
    /// IO链路模块（Modules/IOLink.scfg，文件内容为带类型名的 DAQManager）：启动各设备的采集循环
    /// </summary>
    public class IOLinkServer : ZALVIRIO.SCADA.Common.Runner
    {
        private DAQManager _daqManager;

        public IOLinkServer()
        {
            Name = "IOLink";
            DAQManager = new DAQManager();
        }

        public DAQManager DAQManager
        {
            get { return _daqManager; }
            set
            {
                _daqManager = value;
                // The back-link lets IOCommand reach NetServiceIOGroups through the manager's
                // Parent.
                _daqManager.Parent = this;
                Command = new IOCommand(_daqManager);
            }
        }

        /// <summary>
        /// 各网络服务的IO变量副本组（键为服务名），随设备表存于模块文件
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, ZALVIRIO.SCADA.Tag.TagGroup> NetServiceIOGroups => DAQManager.NetServiceIOGroups;

        [JsonIgnore]
        public IOTagManager IOTagManager { get; } = new IOTagManager();

        /// <summary>
        /// 读模块文件；没有文件时为空的设备表
        /// </summary>
        public override bool Load(string fileName)
        {
            // Only the first file name is kept; later loads from other paths leave FileName as it
            // was.
            if (string.IsNullOrEmpty(FileName))
            {
                FileName = fileName;
            }
            if (!File.Exists(fileName))
            {
                DAQManager = new DAQManager();
                return true;
            }
            // A file that deserializes to null or to another type gives an empty table, and the
            // method returns true in both cases.
            DAQManager = JsonHelper.JsonDeserializeFromFile(fileName, typeof(DAQManager)) as DAQManager ?? new DAQManager();
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            // The target folder is created first, so saving into a new path still works.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            File.WriteAllText(fileName, JsonHelper.TransferObjectJsonSerialize(DAQManager, true));
            return true;
        }

        /// <summary>
        /// 设备与变量归位，按全名与标识建变量表
        /// </summary>
        public override bool Init()
        {
            // Both maps are cleared and rebuilt, so repeated Init calls drop the tags of removed
            // devices. A later tag with the same full name or identity replaces an earlier one.
            IOTagManager.TagFullNameMap.Clear();
            IOTagManager.TagIdMap.Clear();
            foreach (var device in DAQManager.Devices)
            {
                device.Parent = DAQManager;
                device.Init();
                foreach (var tag in device.IoTags)
                {
                    IOTagManager.TagFullNameMap[tag.FullName] = tag;
                    IOTagManager.TagIdMap[tag.Identity] = tag;
                }
            }
            return true;
        }

        public override bool Start()
        {
            DAQManager.Start();
            IsRunning = true;
            return true;
        }

        public override bool Stop()
        {
            DAQManager.Stop();
            IsRunning = false;
            return true;
        }

        public override bool Exit()
        {
            // Exit does no work of its own beyond Stop.
            return Stop();
        }
    }

    /// <summary>
    /// 运行时变量表
    /// </summary>
    public class IOTagManager
    {
        public Dictionary<string, IIOTag> TagFullNameMap { get; } = new Dictionary<string, IIOTag>();

        public Dictionary<long, IIOTag> TagIdMap { get; } = new Dictionary<long, IIOTag>();
    }
}
