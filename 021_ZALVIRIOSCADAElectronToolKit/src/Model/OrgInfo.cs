/*
 * Organisation record returned by GetOrg.
 */
namespace ZALVIRIO.SCADA.ElectronToolKit.Model
{
    public class OrgInfo
    {
        public double Id { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
    }
}
