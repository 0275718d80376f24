/*
 * Equipment record with its model. ElectronToolKitCommand.GetDevice reads Code, Name,
 * EquipModelCode and EquipModelName from records of this shape.
 */
namespace ZALVIRIO.SCADA.ElectronToolKit.Model
{
    public class ScadaEquipInfo
    {
        public double Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public double EquipModelId { get; set; }
        public string EquipModelCode { get; set; }
        public string EquipModelName { get; set; }
        public double? ResourceId { get; set; }
        public int? InvorgId { get; set; }
    }
}
