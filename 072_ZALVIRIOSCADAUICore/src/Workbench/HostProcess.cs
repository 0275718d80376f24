/*
 * Enumerates three host process kinds, implicitly numbered 0, 1 and 2.
 */
namespace ZALVIRIO.SCADA.UICore.Workbench
{
    public enum HostProcess
    {
        SMOM,
        MELLARIADev,
        HMI
    }
}
