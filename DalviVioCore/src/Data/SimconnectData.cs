using System.Runtime.InteropServices;

namespace DalviVio.Core.Data
{
    /// <summary>
    /// The aircraft data registered for DEFINITIONS.scData. Fields follow the AddToDataDefinition
    /// calls in SimconnectManager.initDataRequest, in the same order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct SimconnectData
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Title;
        public double Latitude;
        public double Longitude;
        public double GroundSpeed;
        public double AltAgl;
        public double AltAsl;
        public double OnGround;
        public double Vs;
        public double Heading;
        public double TrueHeading;
        public double Airspeed;
        public double WindVelocity;
        public double WindDirection;
        public double SeaLevelPressure;
        public double Visibility;
        public double Temperature;
        public double CgAlt;
        public double Slew;
    }
}
