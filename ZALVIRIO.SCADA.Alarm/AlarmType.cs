namespace ZALVIRIO.SCADA.Alarm
{
    /// <summary>
    /// Data kind of an alarm template. Analog, SingleBit and TextDisplay carry the numbers of the
    /// tag types (0 number, 1 bool, 2 string), so a tag type casts to its template kind; BIT, INT
    /// and REAL are other names of those three numbers.
    /// </summary>
    public enum AlarmType
    {
        NULL = -1,
        Analog = 0,
        SingleBit = 1,
        TextDisplay = 2,
        AllInOne = 3,
        Others = 4,
        StartStopConfig = 5,
        BIT = 0,
        INT = 1,
        REAL = 2
    }
}
