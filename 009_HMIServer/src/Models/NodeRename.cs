/*
 * Request to move or rename a node: old group path and name, new group path and name, insert
 * position.
 */
namespace HMIServer.Models
{
    public class NodeRename
    {
        public string OldGroupPath { get; set; }

        public string OldName { get; set; }

        public string NewGroupPath { get; set; }

        public string NewName { get; set; }

        public int InsertIndex { get; set; }
    }
}
