/*
 * Resource record under a workshop, as returned by GetWipResource for an organisation and
 * workshop.
 */
namespace ZALVIRIO.SCADA.ElectronToolKit.Model
{
    public class ScadaWipResourceInfo
    {
        public double Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public double WorkShopId { get; set; }
        public bool VirtualLine { get; set; }
        public int? InvOrgId { get; set; }
    }
}
