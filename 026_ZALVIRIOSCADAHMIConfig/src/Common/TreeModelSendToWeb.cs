/*
 * Turns a tree of view-model nodes into a JSON-ready copy for the page. Each node keeps its full
 * path to the root, its name, whether it is an HMITreeNodeGroupViewModel, and recursively built
 * children.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.HMIConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Collections.Generic;


namespace ZALVIRIO.SCADA.HMIConfig.Common
{
    public class TreeModelSendToWeb
    {
        public List<TreeModelSendToWeb> Children { get; set; } = new List<TreeModelSendToWeb>();

        public string FullPath { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Include makes isGroup false appear in the JSON even where serializer settings would
        /// leave default values out.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool IsGroup { get; set; }

        public TreeModelSendToWeb(TreeNodeBaseViewModel treeNode)
        {
            FullPath = treeNode.GetFullPathNameToRoot();
            Name = treeNode.Name;
            if (treeNode is HMITreeNodeGroupViewModel)
            {
                IsGroup = true;
            }
        // Recursion depth equals the tree depth. A node with null or no children keeps the
        // initialized empty list, so Children is never null.
        LoadChildren(treeNode);
        }


        private void LoadChildren(TreeNodeBaseViewModel treeNode)
        {
            if (treeNode.ChildViewModels != null && treeNode.ChildViewModels.Count > 0)
            {
                foreach (TreeNodeBaseViewModel child in treeNode.ChildViewModels)
                {
                    Children.Add(new TreeModelSendToWeb(child));
                }
            }
        }
    }
}
