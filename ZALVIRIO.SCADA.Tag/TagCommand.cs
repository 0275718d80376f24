using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Tag
{
    /// <summary>
    /// 变量模块的命令对象
    /// </summary>
    public class TagCommand : BaseObject, IBaseCommand
    {
        private readonly TagServer _tagServer;

        public TagCommand(TagServer tagServer)
        {
            _tagServer = tagServer;
            Name = "TagCommand";
        }

        /// <summary>
        /// 变量组（按全名，如"Tag.G1"）及其子组下的变量全名，从startPosition起最多maxSize个
        /// </summary>
        public List<string> SearchProperties(string groupFullName, int startPosition, int maxSize)
        {
            var group = FindGroup(_tagServer?.RootTagGroup, groupFullName);
            return group == null ? new List<string>() : AllTags(group).Select(t => t.FullName).Skip(startPosition).Take(maxSize).ToList();
        }

        private static TagGroup FindGroup(TagGroup group, string fullName)
        {
            if (group == null || fullName == null)
            {
                return null;
            }
            return group.FullName == fullName ? group : group.TagGroups.Select(g => FindGroup(g, fullName)).FirstOrDefault(g => g != null);
        }

        private static IEnumerable<Common.ITag> AllTags(TagGroup group)
        {
            return group.Tags.Concat(group.TagGroups.SelectMany(AllTags));
        }
    }
}
