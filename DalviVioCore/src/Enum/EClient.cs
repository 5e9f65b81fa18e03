namespace DalviVio.Core.Enum
{
    /// <summary>
    /// Pad clients, sent by the pad as 0 to 3, and the other log sources.
    /// </summary>
    public enum EClient
    {
        Panel,
        Browser,
        Instrument,
        Vr,
        MSFS,
        Program
    }
}
