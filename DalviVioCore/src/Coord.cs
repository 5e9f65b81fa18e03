using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace DalviVio.Core
{
    /// <summary>
    /// The lowercase lat and lng member names are the names used in serialized JSON.
    /// </summary>
    [DataContract]
    public class Coord
    {
        [DataMember]
        public double lat { get; set; }
        [DataMember]
        public double lng { get; set; }
        public Coord() { }

        public Coord(Location loc)
        {
            lat = loc.Latitude;
            lng = loc.Longitude;
        }
        public Location ToLocation()
        {
            return new Location(lat, lng);
        }
        public bool EqualsTo(Coord c)
        {
            if (c.lat == lat && c.lng == lng)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Produces degrees, minutes and seconds with a hemisphere letter, for example 45.5 and
        /// -73.25 give "N45° 30' 0\",W73° 15' 0\"".
        /// </summary>
        public string ToGpsCoords()
        {
            int latSign = 1;
            int lonSign = 1;

            string coord = "";
            if (lat >= 0)
            {
                coord += "N";
            }
            else
            {
                latSign = -1;
                coord += "S";
            }
            // The sign is removed first so Floor works on the magnitude; otherwise southern and
            // western values would round away from zero.
            double d1 = Math.Floor(lat * latSign);
            // Whole degrees use the current culture while minutes and seconds use the invariant
            // one.
            coord += d1.ToString() + "° ";
            // Minutes are rounded to three decimals before the seconds are taken from them, so
            // seconds come from the rounded minutes.
            double andereD = Math.Round((lat * latSign - d1) * 60, 3);
            double d2 = Math.Floor(andereD);
            coord += d2.ToString(CultureInfo.InvariantCulture) + "' ";
            double andereD2 = Math.Round((andereD - d2) * 60, 3);
            coord += andereD2.ToString(CultureInfo.InvariantCulture) + "\",";

            if (lng >= 0)
            {
                coord += "E";
            }
            else
            {
                lonSign = -1;
                coord += "W";
            }
            double d3 = Math.Floor(lng * lonSign);
            coord += d3.ToString() + "° ";
            double andereD3 = Math.Round((lng * lonSign - d3) * 60, 3);
            double d4 = Math.Floor(andereD3);
            coord += d4.ToString(CultureInfo.InvariantCulture) + "' ";
            double andereD4 = Math.Round((andereD3 - d4) * 60, 3);
            coord += andereD4.ToString(CultureInfo.InvariantCulture) + "\"";

            return coord;
        }
    }
}
