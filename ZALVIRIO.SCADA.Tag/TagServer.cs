/*
 * Reads and writes the variable module's JSON file and prepares its tags for a run. The file holds
 * the root tag group's own members plus an extra NetServiceTagGroups member that holds the network
 * services' copy groups. Load parses the same text twice, once for each part, and SaveAs puts them
 * back into one object. Init sets each tag in the root tree to its initial value and marks the
 * module Normal. Start, Stop and Exit only switch IsRunning and Status.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.Tag
{
    /// <summary>
    /// 变量模块：模块文件（TagInfo.scfg）保存根变量组 "Tag"，变量全名为 "Tag.&lt;组&gt;.&lt;变量&gt;"
    /// </summary>
    public class TagServer : Runner
    {
        /// <summary>
        /// Auto writes a type name wherever the runtime type differs from the declared one, so
        /// derived tag classes come back as the same class; Load and SaveAs must share these
        /// settings.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        public TagServer()
        {
            Name = "TagServer";
            Command = new TagCommand(this);
        }

        public TagGroup RootTagGroup { get; set; } = new TagGroup { Name = "Tag" };

        /// <summary>
        /// 网络服务的变量副本组，按服务名（组名为服务名，其下"Tag"组）；存于模块文件中根组旁的同名成员
        /// </summary>
        public Dictionary<string, TagGroup> NetServiceTagGroups { get; } = new Dictionary<string, TagGroup>();

        /// <summary>
        /// A missing file leaves an empty root group.
        /// </summary>
        public override bool Load(string fileName)
        {
            if (File.Exists(fileName))
            {
                var text = File.ReadAllText(fileName);
                // A file whose JSON is null keeps the current root group.
                RootTagGroup = JsonConvert.DeserializeObject<TagGroup>(text, Settings) ?? RootTagGroup;
                // The second pass reads only the extra member; the anonymous template gives its
                // shape.
                var file = JsonConvert.DeserializeAnonymousType(text, new { NetServiceTagGroups = new Dictionary<string, TagGroup>() }, Settings);
                foreach (var pair in file?.NetServiceTagGroups ?? new Dictionary<string, TagGroup>())
                {
                    // Entries merge by key, overwriting same-named services and keeping ones
                    // absent from the file.
                    NetServiceTagGroups[pair.Key] = pair.Value;
                }
            }
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            // GetFullPath makes a bare file name give its real folder, not the empty string
            // CreateDirectory rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            var serializer = JsonSerializer.Create(Settings);
            var json = JObject.FromObject(RootTagGroup, serializer);
            // Added beside the root group's own properties, which is where the second pass in Load
            // finds it.
            json[nameof(NetServiceTagGroups)] = JObject.FromObject(NetServiceTagGroups, serializer);
            File.WriteAllText(fileName, json.ToString());
            return true;
        }

        /// <summary>
        /// Each tag starts at its initial value; one that does not convert is logged and left as it is.
        /// </summary>
        public override bool Init()
        {
            foreach (var tag in AllTags(RootTagGroup))
            {
                try
                {
                    // A null initial value is skipped, so the tag keeps its current value.
                    if (tag.InitValue != null)
                    {
                        tag.Value = tag.InitValue;
                    }
                }
                catch (Exception e)
                {
                    // Catches errors from the Value setter, including ValueChanged handlers, so
                    // one bad tag does not stop the loop.
                    Logger.Warn(tag.FullName + " 初始值无效：" + e.Message);
                }
            }
            Status = ControllerStatus.Normal;
            return true;
        }

        public override bool Start()
        {
            IsRunning = true;
            Status = ControllerStatus.Running;
            return true;
        }

        public override bool Stop()
        {
            IsRunning = false;
            Status = ControllerStatus.Stopped;
            return true;
        }

        public override bool Exit()
        {
            return Stop();
        }

        private static IEnumerable<ITag> AllTags(TagGroup group)
        {
            // Lazy and depth first: a group's own tags come before its subgroups' tags.
            return group.Tags.Concat(group.TagGroups.SelectMany(AllTags));
        }
    }
}
