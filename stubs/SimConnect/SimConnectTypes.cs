// Stand-in for the simulator's SimConnect managed library (Microsoft.FlightSimulator.SimConnect),
// which can't be had here. It reads and writes simulator.json instead of talking to the simulator.
// This file holds the enums and reply types the program uses.
namespace Microsoft.FlightSimulator.SimConnect
{
    /// <summary>
    /// Type of one variable in a data definition.
    /// </summary>
    public enum SIMCONNECT_DATATYPE
    {
        FLOAT64,
        STRING256
    }

    /// <summary>
    /// Kind of object a by-type request asks for.
    /// </summary>
    public enum SIMCONNECT_SIMOBJECT_TYPE
    {
        USER
    }

    /// <summary>
    /// How often a per-object request is answered. The stand-in answers once.
    /// </summary>
    public enum SIMCONNECT_PERIOD
    {
        SECOND
    }

    /// <summary>
    /// Flags of SetDataOnSimObject.
    /// </summary>
    public enum SIMCONNECT_DATA_SET_FLAG
    {
        DEFAULT = 0
    }

    /// <summary>
    /// Flags of RequestDataOnSimObject.
    /// </summary>
    public enum SIMCONNECT_DATA_REQUEST_FLAG
    {
    }

    /// <summary>
    /// One waypoint of an AI object's route.
    /// </summary>
    public struct SIMCONNECT_DATA_WAYPOINT
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public uint Flags;
        public double ktsSpeed;
        public double percentThrottle;
    }

    /// <summary>
    /// Base of every reply. A quit reply is a plain SIMCONNECT_RECV.
    /// </summary>
    public class SIMCONNECT_RECV
    {
    }

    /// <summary>
    /// Reply sent once the connection is open.
    /// </summary>
    public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV
    {
    }

    /// <summary>
    /// Reply reporting a failed call. The stand-in sends it when simulator.json can't be read or
    /// is not a JSON object.
    /// </summary>
    public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV
    {
    }

    /// <summary>
    /// Reply to RequestDataOnSimObject.
    /// </summary>
    public class SIMCONNECT_RECV_SIMOBJECT_DATA : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        /// <summary>
        /// The registered struct as the only item, or the raw values when no struct is registered.
        /// </summary>
        public object[] dwData;
    }

    /// <summary>
    /// Reply to RequestDataOnSimObjectType.
    /// </summary>
    public class SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE : SIMCONNECT_RECV_SIMOBJECT_DATA
    {
    }

    /// <summary>
    /// Reply giving the id of a spawned object. The stand-in never sends it.
    /// </summary>
    public class SIMCONNECT_RECV_ASSIGNED_OBJECT_ID : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwObjectID;
    }
}
