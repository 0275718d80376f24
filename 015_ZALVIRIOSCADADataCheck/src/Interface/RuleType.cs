/*
 * Numeric codes for rule kinds; the last three members are aliases sharing earlier values, so they
 * compare equal.
 */
namespace ZALVIRIO.SCADA.DataCheck.Interface
{
    public enum RuleType
    {
        AnalogLimit = 1,
        AnalogDeviation = 2,
        AnalogCondition = 4,
        DigitalPreset = 8,
        StringPreset = 22,
        // The editor's names of the same kinds.
        AnalogLimitRule = AnalogLimit,
        DigitalPresetRule = DigitalPreset,
        StringPresetRule = StringPreset
    }
}
