/*
 * A module group's full name, and whether subscriptions should include it.
 */
namespace ZALVIRIO.SCADA.NetService
{
    public class ModuleGroupInfo
    {
        public string GroupFullName { get; set; }
        public bool IsUsed{ get; set; }
    }
}
