/*
 * Event data for a project operation. Each constructor fills a different subset: path, operation
 * and optional description; only a new name; or new and old names with an operation. The remaining
 * members stay null or default, and HasError is only set through its property.
 */
using System;

namespace ZALVIRIO.SCADA.UICore.Project.Model
{
    public class OperateProjectEventArgs : EventArgs
    {
        public string NewName { get; set; }
        public string OldName { get; set; }
        public string ProjectPath { get; set; }
        public string ProjectDescription { get; set; }
        public Operate Operate { get; set; }
        public bool HasError { get; set; }
        public OperateProjectEventArgs(string projectPath,Operate operate,string description = null)
        {
            ProjectPath = projectPath;
            Operate = operate;
            ProjectDescription = description;
        }
        /// <summary>
        /// This constructor leaves Operate at its type's default value.
        /// </summary>
        public OperateProjectEventArgs(string newName)
        {
            NewName = newName;
        }
        public OperateProjectEventArgs(string newName,string oldName, Operate operate)
        {
            NewName = newName;
            Operate = operate;
            OldName = oldName;
        }
    }
}
