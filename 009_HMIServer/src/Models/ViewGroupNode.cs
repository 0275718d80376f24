/*
 * Tree node for view groups: each group holds view nodes and child groups, and FindGroupNode walks
 * down the tree by slash-separated group names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace HMIServer.Models
{
    public class ViewGroupNode
    {
        public string Name { get; set; }

        /// <summary>
        /// Excluded from JSON in both directions.
        /// </summary>
        [JsonIgnore]
        public string PhysicalPath { get; set; }

        public List<ViewNode> ChildrenNodes { get; set; }

        public List<ViewGroupNode> ChildrenGroupNodes { get; set; }

        public ViewGroupNode FindGroupNode(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return this;
            }
            // Each segment must match a child group's Name exactly, e.g. "a/b" returns group b
            // under group a; a missing segment or a null child list gives null.
            var queue = new System.Collections.Generic.Queue<string>(path.Split("/"));
            ViewGroupNode node = this;
            while(queue.Count > 0)
            {
                var name = queue.Dequeue();
                node = node.ChildrenGroupNodes?.FirstOrDefault(g=>g.Name == name);
                if (node == null)
                {
                    return null;
                }
            }
            return node;
        }
    }
}
