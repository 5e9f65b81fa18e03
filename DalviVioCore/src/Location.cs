using System;
using System.Data.SQLite;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DalviVio.Core
{
    /// <summary>
    /// A latitude and longitude in decimal degrees.
    /// </summary>
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// Parses the WorldPosition text of a flight plan, e.g. N47° 27' 49.45",W122° 18' 42.20",+000433.00;
        /// the altitude part is ignored.
        /// </summary>
        public Location(string worldPosition)
        {
            string[] parts = worldPosition.Split(',');
            Latitude = parseDms(parts[0]);
            Longitude = parseDms(parts[1]);
        }

        private static double parseDms(string text)
        {
            Match m = Regex.Match(text.Trim(), "^([NSEW])\\s*(\\d+)\\D+(\\d+)'\\s*([\\d.]+)\"?$");
            if (!m.Success)
            {
                throw new FormatException("Invalid position: " + text);
            }
            double value = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)
                + double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) / 60
                + double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture) / 3600;
            return m.Groups[1].Value == "S" || m.Groups[1].Value == "W" ? -value : value;
        }

        /// <summary>
        /// Magnetic variation in degrees (east positive) of the nearest airport in the navdata, 0
        /// when there is none.
        /// </summary>
        public double GetMagVar()
        {
            using (SQLiteDataReader reader = Database.GetNavdataReader("SELECT mag_var FROM airport ORDER BY ABS(lonx - @lon) + ABS(laty - @lat) LIMIT 1",
                new SQLiteParameter("@lon", Longitude), new SQLiteParameter("@lat", Latitude)))
            {
                return reader.Read() ? Database.SafeGetDouble(reader, 0) : 0;
            }
        }

        public Coord ToCoord()
        {
            return new Coord(this);
        }
    }
}
