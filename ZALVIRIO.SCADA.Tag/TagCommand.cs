/*
 * Serves tag-module commands over TagServer's tag tree: it searches tag names under a group and
 * manages copies of other services' tag modules, kept in NetServiceTagGroups under each service
 * name. Export deep-copies the live root group by a JSON round trip, prunes the copy with Keep and
 * serializes it with type names. Import deserializes that text and merges its groups and tags into
 * the service's module root. The copies' full names carry the service name and a dot before the
 * remote name; the helpers strip this with Substring(serviceName.Length + 1), so "S1.Tag.G1"
 * becomes "Tag.G1".
 */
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
            // AllTags lists a group's own tags before descending into its sub-groups, and paging
            // follows that order. For example, startPosition 10 with maxSize 5 yields the 11th to
            // 15th names. An unknown group gives an empty list.
            return group == null ? new List<string>() : AllTags(group).Select(t => t.FullName).Skip(startPosition).Take(maxSize).ToList();
        }

        /// <summary>
        /// 网络服务的变量组（服务名下的"Tag"组，其子组为可选的分组），没有时为null
        /// </summary>
        public TagGroup GetNetTagGroup(string serviceName)
        {
            var groups = _tagServer?.NetServiceTagGroups;
            // Returns the first child of the service's entry whatever its name, so it relies on
            // the module root being that entry's first group.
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
            // Searches every service's module root and matches the whole full name, service prefix
            // included.
            return groups.Select(g => GetNetTagGroup(g.Key)).Where(g => g != null)
                .SelectMany(AllTags).FirstOrDefault(t => t.FullName == path);
        }

        /// <summary>
        /// 本工程所选分组（全名，如"Tag"或"Tag.G1"）及其变量，写成模块根组"Tag"的JSON，导入方由AddServiceModuleGroup建为副本
        /// </summary>
        public string GetNetServiceModuleStr(string serviceName, List<string> groups)
        {
            // The serialize-then-deserialize pass yields a detached copy, so Keep's removals never
            // touch the live tree.
            return ServiceModuleStr(JsonHelper.JsonDeserialize<TagGroup>(JsonHelper.TransferObjectJsonSerialize(_tagServer.RootTagGroup, true)), groups);
        }

        /// <summary>
        /// 服务所选分组（远程全名，如"Tag.G1"；为空时全部）的副本变量全名，如"Tag.G1.T1"，addServiceName时前加服务名
        /// </summary>
        public List<string> GetNetServiceTagNames(string serviceName, List<string> groups, bool addServiceName)
        {
            return ServiceTagNames(GetNetTagGroup(serviceName), serviceName, groups, addServiceName);
        }

        public bool AddServiceModuleGroup(string serviceName, string group)
        {
            return AddServiceGroup(_tagServer?.NetServiceTagGroups, serviceName, group);
        }

        public bool DeleteServiceModuleGroup(string serviceName, List<string> groups)
        {
            return DeleteServiceGroups(_tagServer?.NetServiceTagGroups, serviceName, groups);
        }

        public List<string> GetNetServiceGroups(string serviceName, bool addServiceName = false)
        {
            return ServiceGroups(GetNetTagGroup(serviceName), serviceName, addServiceName);
        }

        /// <summary>
        /// 模块根组（已是副本）只留所选分组中的变量及通往它们的组，带类型名写成JSON
        /// </summary>
        public static string ServiceModuleStr(TagGroup module, List<string> groups)
        {
            Keep(module, groups);
            return JsonHelper.TransferObjectJsonSerialize(module, true);
        }

        /// <summary>
        /// 导入服务的模块根组（ServiceModuleStr所写）：其下的组与变量替换服务名下同名模块组中的同名项
        /// </summary>
        public static bool AddServiceGroup(Dictionary<string, TagGroup> groups, string serviceName, string value)
        {
            // A null dictionary, an empty service name or empty text short-circuits to null, which
            // returns false just as a null deserialization result does.
            var module = groups == null || string.IsNullOrEmpty(serviceName) || string.IsNullOrEmpty(value) ? null : JsonHelper.JsonDeserialize<TagGroup>(value);
            if (module == null)
            {
                return false;
            }
            if (!groups.TryGetValue(serviceName, out var service))
            {
                groups[serviceName] = service = new TagGroup { Name = serviceName };
            }
            var root = service.TagGroups[module.Name];
            if (root == null)
            {
                service.TagGroups.Add(root = new TagGroup { Name = module.Name });
            }
            // Each imported sub-group or tag first removes the same-named item from the existing
            // root and is then added. Existing items that the import does not name are kept, so
            // repeated imports merge.
            foreach (var group in module.TagGroups.ToList())
            {
                root.TagGroups.Remove(root.TagGroups[group.Name]);
                root.TagGroups.Add(group);
            }
            foreach (var tag in module.Tags.ToList())
            {
                root.Tags.Remove(root.Tags[tag.Name]);
                root.Tags.Add(tag);
            }
            return true;
        }

        /// <summary>
        /// 删除服务名下所选分组（GetNetServiceGroups的名称）；分组为null时删除整个服务
        /// </summary>
        public static bool DeleteServiceGroups(Dictionary<string, TagGroup> groups, string serviceName, List<string> names)
        {
            if (groups == null || serviceName == null || !groups.TryGetValue(serviceName, out var service))
            {
                return false;
            }
            // With names null, the whole service entry is removed and the result says whether it
            // existed. Otherwise the result is true even when no group matched.
            if (names == null)
            {
                return groups.Remove(serviceName);
            }
            foreach (var root in service.TagGroups)
            {
                // Only direct sub-groups of each module root are compared, by remote name: names
                // ["Tag.G1"] for service "S1" removes "S1.Tag.G1".
                foreach (var group in root.TagGroups.Where(g => names.Contains(g.FullName.Substring(serviceName.Length + 1))).ToList())
                {
                    root.TagGroups.Remove(group);
                }
            }
            return true;
        }

        public static List<string> ServiceTagNames(TagGroup root, string serviceName, List<string> groups, bool addServiceName)
        {
            // Names are stripped to remote form before IsChosen, so the filter uses the same names
            // as the export. With addServiceName the prefix is put back, so "Tag.G1.T1" becomes
            // "S1.Tag.G1.T1".
            return root == null ? new List<string>() : AllTags(root).Select(t => t.FullName.Substring(serviceName.Length + 1))
                .Where(n => IsChosen(n, groups)).Select(n => addServiceName ? serviceName + "." + n : n).ToList();
        }

        /// <summary>
        /// 服务模块根组下的分组：远程全名（如"Tag.G1"），addServiceName时为副本全名
        /// </summary>
        public static List<string> ServiceGroups(TagGroup root, string serviceName, bool addServiceName)
        {
            return root == null ? new List<string>() : root.TagGroups.Select(g => addServiceName ? g.FullName : g.FullName.Substring(serviceName.Length + 1)).ToList();
        }

        /// <summary>
        /// 全名在所选分组之一之中（或就是它）；没有所选分组时都算
        /// </summary>
        private static bool IsChosen(string fullName, List<string> groups)
        {
            // Appending a dot to both sides makes "Tag.G1" match itself and "Tag.G1.T1", but not
            // "Tag.G10".
            return groups == null || groups.Count == 0 || groups.Any(g => (fullName + ".").StartsWith(g + "."));
        }

        /// <summary>
        /// Prunes in place, bottom-up. Unchosen tags are removed first, and each sub-group is
        /// pruned before it is judged. A sub-group is dropped only if it is unchosen and left
        /// empty, so groups on the path to a chosen item survive. With groups ["Tag.G1"], tag
        /// "Tag.T0" is removed while "Tag.G1" stays; the group passed in is never removed itself.
        /// </summary>
        private static void Keep(TagGroup group, List<string> groups)
        {
            foreach (var tag in group.Tags.Where(t => !IsChosen(t.FullName, groups)).ToList())
            {
                group.Tags.Remove(tag);
            }
            foreach (var sub in group.TagGroups.ToList())
            {
                Keep(sub, groups);
                if (!IsChosen(sub.FullName, groups) && sub.GetValues().Count == 0)
                {
                    group.TagGroups.Remove(sub);
                }
            }
        }

        private static TagGroup FindGroup(TagGroup group, string fullName)
        {
            if (group == null || fullName == null)
            {
                return null;
            }
            // Searches depth-first in child order; the lazy Select with FirstOrDefault stops at
            // the first group whose full name matches.
            return group.FullName == fullName ? group : group.TagGroups.Select(g => FindGroup(g, fullName)).FirstOrDefault(g => g != null);
        }

        private static IEnumerable<ITag> AllTags(TagGroup group)
        {
            return group.Tags.Concat(group.TagGroups.SelectMany(AllTags));
        }
    }
}
