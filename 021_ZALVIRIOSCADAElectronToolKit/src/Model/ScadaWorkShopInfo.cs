/*
 * Workshop record returned by GetWorkShop for an organisation ID.
 */
namespace ZALVIRIO.SCADA.ElectronToolKit.Model
{
    public class ScadaWorkShopInfo
    {
        public double Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int? InvOrgId { get; set; }
    }
}
