namespace DalviVio.Core.Enum
{
    /// <summary>
    /// Flight state driven by FlightController; a new Aircraft starts Ready.
    /// </summary>
    public enum EStatus
    {
        Ready,
        Flight,
        Ground
    }
}
