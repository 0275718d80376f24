namespace ZALVIRIO.SCADA.Alarm.Interface
{
    /// <summary>
    /// Rule kinds; each kind has the short, the view and the filter names the callers use.
    /// </summary>
    public enum AlarmRuleType
    {
        AnalogLimit = 1,
        AnalogDeviation = 2,
        AnalogCondition = 4,
        DigitalPreset = 8,
        StringPreset = 16,
        AnalogRate = 32,
        StringChanged = 64,

        Analog = AnalogLimit,
        LIMIT = AnalogLimit,
        Comparison = AnalogLimit,
        DEVIATION = AnalogDeviation,
        Deviation = AnalogDeviation,
        CONDITION = AnalogCondition,
        DeviationSetting = AnalogCondition,
        PRESET = DigitalPreset,
        StateChange = DigitalPreset,
        StringPresetRule = StringPreset,
        SettingString = StringPreset,
        RATE = AnalogRate,
        RateOfChange = AnalogRate,
        StringChange = StringChanged
    }
}
