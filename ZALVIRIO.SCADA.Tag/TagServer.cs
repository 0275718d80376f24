using Newtonsoft.Json;
using System.IO;
using ZALVIRIO.SCADA.Common;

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

        public override bool Init()
        {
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
    }
}
