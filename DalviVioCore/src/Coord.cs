/*
 * A latitude/longitude pair serialized through data contracts as lat and lng, convertible to and
 * from Location. ToGpsCoords renders it as hemisphere, degrees, minutes and seconds text.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace DalviVio.Core
{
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
        /// <summary>
        /// Exact double comparison with no tolerance; a null c throws.
        /// </summary>
        public bool EqualsTo(Coord c)
        {
            if (c.lat == lat && c.lng == lng)
            {
                return true;
            }
            return false;
        }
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
            // The sign is removed first so Floor works on the magnitude. For example, -33.5 gives
            // "S", 33°, 30' and 0", written as S33° 30' 0",.
            double latDegrees = Math.Floor(lat * latSign);
            coord += latDegrees.ToString() + "° ";
            // Minutes are rounded to three decimals before being split into whole minutes and
            // seconds.
            double latMinutes = Math.Round((lat * latSign - latDegrees) * 60, 3);
            double latWholeMinutes = Math.Floor(latMinutes);
            coord += latWholeMinutes.ToString(CultureInfo.InvariantCulture) + "' ";
            double latSeconds = Math.Round((latMinutes - latWholeMinutes) * 60, 3);
            // A comma separates the latitude from the longitude part.
            coord += latSeconds.ToString(CultureInfo.InvariantCulture) + "\",";

            if (lng >= 0)
            {
                coord += "E";
            }
            else
            {
                lonSign = -1;
                coord += "W";
            }
            double lonDegrees = Math.Floor(lng * lonSign);
            coord += lonDegrees.ToString() + "° ";
            double lonMinutes = Math.Round((lng * lonSign - lonDegrees) * 60, 3);
            double lonWholeMinutes = Math.Floor(lonMinutes);
            coord += lonWholeMinutes.ToString(CultureInfo.InvariantCulture) + "' ";
            double lonSeconds = Math.Round((lonMinutes - lonWholeMinutes) * 60, 3);
            coord += lonSeconds.ToString(CultureInfo.InvariantCulture) + "\"";

            return coord;
        }
    }
}
