/*
 * Builds a tree of named nodes from backslash-separated path strings. The root instance keeps a
 * dictionary from each full path to its node, so GetTreeNode can find any level directly. Shared
 * prefixes reuse existing nodes. Each node is created through the name-only constructor, which
 * gives it an icon and an empty context menu and turns off renaming.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.Interfaces;

namespace ZALVIRIO.SCADA.IO.CNCConfig
{
    public class CNCTreeViewModel : TreeNodeNomalViewModel
    {
        private List<string> _sourceData { get; set; }
        /// <summary>
        /// This dictionary is only filled on the root; child nodes built by the name constructor
        /// leave it null.
        /// </summary>
        private Dictionary<string, CNCTreeViewModel> _treeNodes { get; set; }
        /// <summary>
        /// With a null or empty list the constructor returns early and leaves the node dictionary
        /// null, so GetTreeNode then returns null for every name.
        /// </summary>
        public CNCTreeViewModel(List<string> sourceData)
        {
            if (sourceData == null || sourceData.Count <= 0)
            {
                return;
            }
            this._sourceData = sourceData;
            this._treeNodes = new Dictionary<string, CNCTreeViewModel>();
            this.LoadTree();
        }
        public CNCTreeViewModel GetTreeNode(string fullName)
        {
            if (string.IsNullOrEmpty(fullName) || this._treeNodes == null || !this._treeNodes.ContainsKey(fullName))
            {
                return null;
            }
            return this._treeNodes[fullName];
        }
        private void LoadTree()
        {
            foreach (var s in this._sourceData)
            {
                if (string.IsNullOrEmpty(s))
                    continue;
                this.CreateTreeNode(s);
            }
        }
        private void CreateTreeNode(string sourceFullName)
        {
            if (sourceFullName == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(sourceFullName))
            {
                return;
            }

            // For example, "A\B\C" splits into ["A","B","C"], and the loop registers "A", "A\B"
            // and "A\B\C" in that order.
            string[] nameArray = sourceFullName.Split('\\');
            if (nameArray.Length == 0)
            {
                return;
            }
            for (int i = 0; i < nameArray.Length; i++)
            {
                string curName = nameArray[i];
                // At i=1 for "A\B\C", curFullName is "A\B" and parentFullName is "A". At i=0 the
                // parent is the empty string.
                string curFullName = string.Join("\\", nameArray, 0, i + 1);
                string parentFullName = string.Join("\\", nameArray, 0, i);
                // Any path that is already registered is skipped. This way a repeated source
                // string adds nothing, and a sibling path such as "A\D" reuses node "A".
                if (this._treeNodes.ContainsKey(curFullName))
                    continue;
                CNCTreeViewModel create = new CNCTreeViewModel(curName);
                this._treeNodes.Add(curFullName, create);
                // curName equals curFullName only at i=0, since deeper full paths contain a
                // separator. First segments therefore attach to the root. For later segments the
                // parent was registered in an earlier iteration, so the dictionary lookup cannot
                // miss.
                if (curName == curFullName)
                    this.AddChild(create);
                else
                    this._treeNodes[parentFullName].AddChild(create);
            }
        }
        public CNCTreeViewModel(string name)
        {
            this.IconType = IconType.Chemical_Plant_150px;
            this.Name = name;
            this.AllowReName = false;
            // The null-conditional call leaves a node without a context menu untouched and
            // otherwise removes any inherited entries.
            this.ContextMenu?.Clear();
        }
    }

}
