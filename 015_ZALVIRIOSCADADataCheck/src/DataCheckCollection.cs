/*
 * Typed collection that holds DataCheckItem objects under an owning DataCheckGroup; the
 * parameterless constructor passes null as the owner.
 */
using ZALVIRIO.SCADA.Common.Collection;

namespace ZALVIRIO.SCADA.DataCheck
{
    public class DataCheckCollection : ObjectCollection<DataCheckGroup, DataCheckItem>
    {
        public DataCheckCollection()
            : this(null)
        {
        }

        public DataCheckCollection(DataCheckGroup alarmGroup)
            : base(alarmGroup)
        {
        }
    }
}
