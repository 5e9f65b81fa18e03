namespace DalviVio.Core.Enum
{
    /// <summary>
    /// Request ids of the spawned simulation objects, matched in SimconnectManager.SimConnect_OnRecvEvent.
    /// </summary>
    public enum EDATA_REQUEST_ID
    {
        FirefighterTruck,
        FirefighterTruckFloat,
        Banner,
        Smoke1,
        Smoke2,
        Smoke3,
        Smoke4,
        Smoke5,
        Water
    }
}
