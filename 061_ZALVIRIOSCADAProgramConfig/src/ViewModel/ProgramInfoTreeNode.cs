/*
 * Provides a node in the program-group tree. The server constructor makes a top node that only
 * carries the ProgramServer and its name. The group constructor makes a node whose Model is a
 * ProgramGroup and whose DataCollection is a ProgramInfosViewModel over that group's Programs,
 * which is the grid of program items shown for the node. LoadModel and SaveModel handle only group
 * nodes fully.
 */
using System;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Program;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ProgramConfig.ViewModel
{
    public class ProgramInfoTreeNode : TreeNodeBaseViewModel
    {
        public ProgramServer ProgramServer { get; set; }
        public ProgramInfosViewModel ProgramInfosViewModel { get; set; }
        protected override bool IsModelMap { get; set; } = true;

        public ProgramInfoTreeNode(ProgramServer programServer)
        {
            this.ProgramServer = programServer;
            // The server node keeps the server as Model, so LoadModel and SaveModel treat it as a
            // non-group node.
            this.Model = ProgramServer;
            this.Name = ProgramServer.Name;
        }

        public ProgramInfoTreeNode(ProgramGroup programGroup)
        {
            Model = programGroup;
            ProgramInfosViewModel = new ProgramInfosViewModel(programGroup.Programs);
            DataCollection = ProgramInfosViewModel;
            // LoadModel replaces the grid built just above with a new ProgramInfosViewModel over
            // the same Programs collection, and it also takes the group's name.
            LoadModel();
        }

        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            ProgramInfoTreeNode programInfoTreeNode = null;
            try
            {
                // Nodes the tree creates start from a new, empty ProgramGroup, so each begins with
                // its own Programs collection.
                programInfoTreeNode = new ProgramInfoTreeNode(new ProgramGroup());
            }
            catch (Exception)
            {
                throw;
            }
            return programInfoTreeNode;
        }

        public override void LoadModel()
        {
            var programInfoTreeNode = Model as ProgramGroup;
            if (programInfoTreeNode == null)
            {
                // A node whose Model is not a ProgramGroup is only logged and keeps its current
                // name and grid.
                Logger.Info("Model is Null");
                return;
            }
            Name = programInfoTreeNode.Name;
            ProgramInfosViewModel = new ProgramInfosViewModel(programInfoTreeNode.Programs);
            DataCollection = ProgramInfosViewModel;
        }

        public override void SaveModel()
        {
            var programInfoTreeNode = Model as ProgramGroup;
            // For a non-group Model, only the grid rows are written back. No name is stored
            // because there is no group to hold it.
            if (programInfoTreeNode == null)
            {
                DataCollection.SaveModel();
                return;
            }
            // Rows are saved before the name, so the group's Programs collection is rebuilt first.
            // GetNodeName then supplies the name for the group.
            DataCollection.SaveModel();
            programInfoTreeNode.Name = GetNodeName();
        }
    }
}
