namespace ZALVIRIO.SCADA.EAP.Machine
{
    /// <summary>
    /// Machine identity fields as named by MES.
    /// </summary>
    public class DeviceInfo
    {

        /// <summary>
        /// 设备编码
        /// </summary>
        public string AssetsCode { get; set; }
        /// <summary>
        /// 设备型号
        /// </summary>
        public string MesModel { get; set; } 

        /// <summary>
        /// 设备名称
        /// </summary>
        public string MesDeviceName { get; set; }
    }
}
