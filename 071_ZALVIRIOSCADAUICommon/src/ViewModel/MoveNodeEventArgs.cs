/*
 * Carries the three nodes of a tree move: the node being moved, the parent it leaves and the
 * target node. All three are fixed at construction because the setters are private.
 */
using System;

namespace ZALVIRIO.SCADA.UICommon.ViewModel
{
    public class MoveNodeEventArgs: EventArgs
    {
        public MoveNodeEventArgs(TreeNodeBaseViewModel movingNode, TreeNodeBaseViewModel oldParentNode, TreeNodeBaseViewModel targetNode)
        {
            this.MovingNode = movingNode;
            this.OldParentNode = oldParentNode;
            this.TargetNode = targetNode;                
        }
        public TreeNodeBaseViewModel MovingNode { get; private set; }
        public TreeNodeBaseViewModel OldParentNode { get; private set; }
        public TreeNodeBaseViewModel TargetNode { get; private set; }
    }
}
