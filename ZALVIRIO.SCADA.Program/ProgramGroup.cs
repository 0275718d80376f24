/*
 * Forms one node of the program tree, holding programs and child groups. Each collection is
 * created on first read with this group as owner, and the setters let a loaded tree replace them.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Program
{
    /// <summary>
    /// 程序组：程序与子组
    /// </summary>
    public class ProgramGroup : BaseObject
    {
        private ObjectCollection<ProgramGroup, IProgramItem> _programs;
        private ObjectCollection<ProgramGroup, ProgramGroup> _programGroups;

        public ObjectCollection<ProgramGroup, IProgramItem> Programs
        {
            // Creating the collection on read means the getter never returns null, even after null
            // has been assigned.
            get { return _programs ?? (_programs = new ObjectCollection<ProgramGroup, IProgramItem>(this)); }
            set { _programs = value; }
        }

        public ObjectCollection<ProgramGroup, ProgramGroup> ProgramGroups
        {
            get { return _programGroups ?? (_programGroups = new ObjectCollection<ProgramGroup, ProgramGroup>(this)); }
            set { _programGroups = value; }
        }
    }
}
