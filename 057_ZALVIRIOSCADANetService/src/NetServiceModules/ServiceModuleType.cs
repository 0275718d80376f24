namespace ZALVIRIO.SCADA.NetService.NetServiceModules
{
    /// <summary>
    /// 服务模块类型。IO、Tag、Alarm 是配置界面所用的同值名称
    /// </summary>
    public enum ServiceModuleType
    {
        IOModule,
        IO = IOModule,
        TagModule,
        Tag = TagModule,
        AlarmModule,
        Alarm = AlarmModule
    }
}
