/*
 * Holds the latest simulator state for the user's aircraft. The constructor seeds Location from
 * PilotLog's last stored location, and each Update call overwrites the fields from one
 * SimconnectData sample. Headings are converted from radians to whole degrees and vertical speed
 * is scaled by 60. AltitudeMax is a running maximum across calls, and each Vs assignment first
 * copies the previous Vs into Smoothness.
 */
using DalviVio.Core.Class.Model;
using DalviVio.Core.Data;
using DalviVio.Core.Enum;
using System;

namespace DalviVio.Core
{
    public class Aircraft
    {
        public Location Location { get; set; }
        public double Altitude { get; set; }
        public double AltitudeAbvGround { get; set; }
        public double AirSpeed { get; set; }
        public double GroundSpeed { get; set; }
        public double Heading { get; set; }
        public double TrueHeading { get; set; }
        public bool OnGround { get; set; } = true;
        public double AltitudeMax { get; set; }
        public double Vs {
            get { return this.vs; }
            // Smoothness takes the old vs before it is replaced, so after Update it holds the
            // previous sample's vertical speed.
            set { Smoothness = vs; this.vs = value; }
        }
        private double vs;
        public double CgAlt { get; set; }
        public bool SlewActive { get; set; }
        public double Msfs { get; set; }
        public EStatus Status { get; set; }
        public double Smoothness { get; set; }
        public string AirportIcao { get; set; } = "";
        public string Model { get; set; } = "";
        public Aircraft()
        {
            Location = PilotLog.GetLastLocation();
        }

        public void Update(SimconnectData scData)
        {
            Location = new Location(scData.Latitude, scData.Longitude);
            Altitude = scData.AltAsl;
            AltitudeAbvGround = scData.AltAgl;
            AirSpeed = scData.Airspeed;
            GroundSpeed = scData.GroundSpeed;
            // Radians to rounded degrees: 1.5708 rad gives 90.
            TrueHeading = Math.Round(180.0 / Math.PI * scData.TrueHeading);
            Heading = Math.Round(180.0 / Math.PI * scData.Heading);
            OnGround = scData.OnGround == 1.0;
            // Only ever raised. It starts at 0, so negative altitudes leave it at 0.
            AltitudeMax = scData.AltAsl > AltitudeMax ? scData.AltAsl : AltitudeMax;
            Vs = scData.Vs * 60.0;
            Model = scData.Title;
            CgAlt = scData.CgAlt;
            SlewActive = scData.Slew == 1.0;
        }
    }
}
