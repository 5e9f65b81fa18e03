/*
 * Finds, for a waypoint, up to five VORs closest by summed degree differences. For each it reports
 * the distance in nautical miles, a heading, the frequency and the range. Stations whose distance
 * exceeds their range are then dropped, so the result can be empty.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;

namespace DalviVio.Core
{
    public class VorToWp
    {
        public string VorIdent { get; set; }
        public double MagVar { get; set; }
        public double Distance { get; set; }
        public double Heading { get; set; }
        public string Freq { get; set; }
        public int Range { get; set; }

        public VorToWp(SQLiteDataReader reader, Location currentLocation)
        {
            VorIdent = Database.SafeGetString(reader, 0);
            MagVar = Database.SafeGetDouble(reader, 1);
            // Distance is measured from the waypoint to the station.
            Distance = Geolocation.GetDistanceInNM(currentLocation, new Location(Database.SafeGetDouble(reader, 2), Database.SafeGetDouble(reader, 3)));
            // Heading goes from the station to the waypoint and uses the station's magnetic
            // variation.
            Heading = Geolocation.GetTrueHeading(new Location(Database.SafeGetDouble(reader, 2), Database.SafeGetDouble(reader, 3)), currentLocation, MagVar);
            Freq = String.Format("{0:0.000}", Convert.ToDouble(Database.SafeGetInt32(reader, 4)) / 1000);
            Range = Database.SafeGetInt32(reader, 5);
        }

        public static List<VorToWp> GetVorIntersection(string ident, string region)
        {
            double lat;
            double lng = 0;

            // ident and region must be non-null because ToUpper is called on them; both are
            // uppercased before the lookup.
            using (SQLiteDataReader reader = Database.GetNavdataReader("SELECT laty, lonx FROM waypoint WHERE ident='" + ident.ToUpper().Replace("'", "''") + "' AND region='" + region.ToUpper().Replace("'", "''") + "'"))
            {
                reader.Read();
                lat = Database.SafeGetDouble(reader, 0);
                lng = Database.SafeGetDouble(reader, 1);
            }

            // Candidates are ranked by summed absolute degree differences and only the first five
            // are kept.
            string commandString = "SELECT ident, mag_var, laty, lonx, frequency, range, ABS(lonx - " + lng.ToString(CultureInfo.InvariantCulture) + ") +ABS(laty - " + lat.ToString(CultureInfo.InvariantCulture) + ") as test  FROM vor ORDER BY test LIMIT 5";
            List<VorToWp> vorsIntersection = new List<VorToWp>();
            using (SQLiteDataReader reader = Database.GetNavdataReader(commandString))
            {
                while (reader.Read())
                {
                    vorsIntersection.Add(new VorToWp(reader, new Location(lat, lng)));
                }
            }

            // Iterates over a copy so removing from the original list doesn't break the
            // enumeration. A station 60 NM away with range 50 is dropped.
            foreach (VorToWp vorTowp in (new List<VorToWp>(vorsIntersection)))
            {
                if (vorTowp.Distance > vorTowp.Range)
                {
                    vorsIntersection.Remove(vorTowp);
                }
            }

            return vorsIntersection;
        }
    }
}
