using System.Collections.Generic;
using System.Linq;

namespace SCADA.Drive
{
    public enum RunState
    {
        Stop,
        Runing,
        Pause,
    }

    /// <summary>
    /// 设备
    /// </summary>
    public interface IDevice
    {
    }

    /// <summary>
    /// A device whose values are not polled by area commands: they are pushed by the device or
    /// filled by the derived driver's own OnScan. Requested names of its areas are listened.
    /// </summary>
    public abstract class VirtualDevice : BaseDevice
    {
        public override RegArea GetRegArea(string regName)
        {
            var areaName = AreaParse(regName.ToUpper());
            return RegAreas.FirstOrDefault(t => t.AreaName == areaName);
        }

        public override bool OnBeforeScan(List<string> regNames)
        {
            base.OnBeforeScan(regNames);
            foreach (var name in regNames.Where(t => !ListenReg.ContainsKey(t) && GetRegArea(t) != null))
            {
                foreach (var reg in GetRegisters(name))
                {
                    AddVarToListenReg(reg.Key, reg.Value);
                }
            }
            return true;
        }
    }
}
