using Newtonsoft.Json;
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
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        public TagServer()
        {
            Name = "TagServer";
            Command = new TagCommand(this);
        }

        public TagGroup RootTagGroup { get; set; } = new TagGroup { Name = "Tag" };

        /// <summary>
        /// 网络服务的变量组，按服务名
        /// </summary>
        public Dictionary<string, TagGroup> NetServiceTagGroups { get; } = new Dictionary<string, TagGroup>();

        /// <summary>
        /// A missing file leaves an empty root group.
        /// </summary>
        public override bool Load(string fileName)
        {
            if (File.Exists(fileName))
            {
                RootTagGroup = JsonConvert.DeserializeObject<TagGroup>(File.ReadAllText(fileName), Settings) ?? RootTagGroup;
            }
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            File.WriteAllText(fileName, JsonConvert.SerializeObject(RootTagGroup, Formatting.Indented, Settings));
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
                    if (tag.InitValue != null)
                    {
                        tag.Value = tag.InitValue;
                    }
                }
                catch (Exception e)
                {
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
            return group.Tags.Concat(group.TagGroups.SelectMany(AllTags));
        }
    }
}
