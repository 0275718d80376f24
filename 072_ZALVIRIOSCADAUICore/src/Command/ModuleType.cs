/*
 * Module kinds that key UI commands in UICmdContainer. Several names alias earlier values
 * (TagServer, ModuleTag and others equal Tag 2, OPC equals IO 1, ServiceTag equals Service 19), so
 * registering or looking up any alias hits the same dictionary entry.
 */
namespace ZALVIRIO.SCADA.UICore.Command
{
    public enum ModuleType
    {
        IO = 1,
        Tag= 2,
        SubTag = 3,
        Variable = 4,
        VariableGroup = 5,
        VariableFolder = 6,
        GlobalVariable = 7,
        IOdevice = 8,
        Develop = 9,
        RealTimeDatabase = 10,
        UserManager = 11,
        RTDB = 12,
        HDB = 13,
        Local = 14,
        BuildInFunction = 15,
        ScadaLib = 16,
        System = 17,
        Structure = 18,
        Service = 19,
        IOTag = 20,
        Const = 21,
        CommonAdvance_IO信号 = 22,
        CommonBasic_模拟量 = 23,
        IOConfig = 24,
        DAQ = 25,
        ScadaH = Tag,
        MonitorVariable = Tag,
        ModuleTag = Tag,
        TagServer = Tag,
        KeyValueDictionary = Tag,
        ServiceTag = Service,
        OPC = IO,
        Recipe = 26,
    }
}
