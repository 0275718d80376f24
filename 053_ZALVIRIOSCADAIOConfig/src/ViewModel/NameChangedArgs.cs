/*
 * Event data for a rename, carrying the old name, the new name and a flag, false by default, that
 * marks a group name change.
 */
using System;
namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class NameChangedArgs : EventArgs
    {
        public bool GroupNameChanged { get; set; }
        public string OldName { get; set; }

        public string NewName { get; set; }

        public NameChangedArgs (string oldName, string newName, bool groupNameChanged = false)
        {
            GroupNameChanged = groupNameChanged;
            OldName = oldName;
            NewName = newName;
        }
    }
}
