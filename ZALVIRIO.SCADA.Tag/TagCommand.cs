using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Helper;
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

        /// <summary>
        /// 网络服务的变量组（服务名下的"Tag"组，其子组为可选的分组），没有时为null
        /// </summary>
        public TagGroup GetNetTagGroup(string serviceName)
        {
            var groups = _tagServer?.NetServiceTagGroups;
            return groups != null && serviceName != null && groups.TryGetValue(serviceName, out var root) ? root.TagGroups.FirstOrDefault() : null;
        }

        /// <summary>
        /// 网络服务分组下的变量（路径为 服务名.Tag.组….变量名），没有时为null
        /// </summary>
        public ITag GetNetServiceTag(string path)
        {
            var groups = _tagServer?.NetServiceTagGroups;
            if (groups == null || string.IsNullOrEmpty(path))
            {
                return null;
            }
            return groups.Select(g => GetNetTagGroup(g.Key)).Where(g => g != null)
                .SelectMany(AllTags).FirstOrDefault(t => t.FullName == path);
        }

        /// <summary>
        /// 服务所选分组的变量全名，JSON数组
        /// </summary>
        public string GetNetServiceModuleStr(string serviceName, List<string> groups)
        {
            return JsonHelper.JsonSerialize(GetNetServiceTagNames(serviceName, groups, false));
        }

        /// <summary>
        /// 服务所选分组（为空时全部）的变量全名，如"Tag.G1.T1"，addServiceName时前加服务名
        /// </summary>
        public List<string> GetNetServiceTagNames(string serviceName, List<string> groups, bool addServiceName)
        {
            var root = GetNetTagGroup(serviceName);
            if (root == null)
            {
                return new List<string>();
            }
            return root.TagGroups.Where(g => groups == null || groups.Count == 0 || groups.Contains(g.Name))
                .SelectMany(AllTags).Select(t => addServiceName ? t.FullName : t.FullName.Substring(serviceName.Length + 1)).ToList();
        }

        public bool AddServiceModuleGroup(string serviceName, string group)
        {
            var groups = _tagServer?.NetServiceTagGroups;
            if (groups == null || string.IsNullOrEmpty(serviceName) || string.IsNullOrEmpty(group))
            {
                return false;
            }
            if (!groups.TryGetValue(serviceName, out var service))
            {
                groups[serviceName] = service = new TagGroup { Name = serviceName };
            }
            if (service.TagGroups.Count == 0)
            {
                service.TagGroups.Add(new TagGroup { Name = "Tag" });
            }
            if (service.TagGroups[0].TagGroups[group] == null)
            {
                service.TagGroups[0].TagGroups.Add(new TagGroup { Name = group });
            }
            return true;
        }

        public bool DeleteServiceModuleGroup(string serviceName, List<string> groups)
        {
            var root = GetNetTagGroup(serviceName);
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
            var root = GetNetTagGroup(serviceName);
            return root == null ? new List<string>() : root.TagGroups.Select(g => addServiceName ? g.FullName : g.Name).ToList();
        }

        private static TagGroup FindGroup(TagGroup group, string fullName)
        {
            if (group == null || fullName == null)
            {
                return null;
            }
            return group.FullName == fullName ? group : group.TagGroups.Select(g => FindGroup(g, fullName)).FirstOrDefault(g => g != null);
        }

        private static IEnumerable<ITag> AllTags(TagGroup group)
        {
            return group.Tags.Concat(group.TagGroups.SelectMany(AllTags));
        }
    }
}
