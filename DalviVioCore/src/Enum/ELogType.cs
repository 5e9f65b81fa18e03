namespace DalviVio.Core.Enum
{
    /// <summary>
    /// Kinds of log shown by the pad: alerts, the program's own messages and the Pilot2ATC
    /// transcript kinds.
    /// </summary>
    public enum ELogType
    {
        ALERT,
        DalviVio,
        ATC,
        Pilot,
        Suggested
    }
}
