/*
 * Plain record for one MES device row: nullable numeric ids plus code and name strings for the
 * device and its equipment model, as listed by the MES picker.
 */
using System;
using System.Windows;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel.SelectMesDevice
{
    public class MesDevice
    {
        public Nullable<double> Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public Nullable<double> EquipModelId { get; set; }
        public string EquipModelCode { get; set; }
        public string EquipModelName { get; set; }
        public Nullable<double> ResourceId { get; set; }
        public Nullable<double> InvOrgId { get; set; }
    }
}
