/*
 * Represents a beacon row from the navdata SQLite database and queries it three ways.
 * GetDescription returns a description for an ident and region, FindRegion returns the region of
 * the same-ident beacon nearest a point, and GetNearNdbs returns every beacon inside a box around
 * a location. SQL is built by concatenation: single quotes in text values are doubled. Numbers use
 * the invariant culture so a comma decimal separator never reaches the query.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;

namespace DalviVio.Core
{
    public class Ndb
    {
        public int ID { get; set; }
        public string Ident { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Frequency { get; set; }
        public int Range { get; set; }
        public double MagVar { get; set; }
        public Location Location { get; set; }

        /// <summary>
        /// Reads columns by position, so the SELECT must list ndb_id, ident, name, type, frequency,
        /// range, mag_var, laty and lonx in that order, as GetNearNdbs does.
        /// </summary>
        public Ndb(SQLiteDataReader reader)
        {
            ID = Database.SafeGetInt32(reader, 0);
            Ident = Database.SafeGetString(reader, 1);
            Name = Database.SafeGetString(reader, 2);
            Type = Database.SafeGetString(reader, 3);
            // Frequency is stored in hundredths, so 35200 becomes "352.0". The string uses the
            // current culture's decimal separator.
            Frequency = String.Format("{0:0.0}", Convert.ToDouble(Database.SafeGetInt32(reader, 4)) / 100);
            Range = Database.SafeGetInt32(reader, 5);
            MagVar = Database.SafeGetDouble(reader, 6);
            // Location takes latitude first, so laty (column 7) comes before lonx.
            Location = new Location(Database.SafeGetDouble(reader, 7), Database.SafeGetDouble(reader, 8));
        }

        public static string GetDescription(string ident, string region)
        {
            string description = "";
            // A null ident or region becomes an empty literal, and doubled quotes keep the text a
            // literal.
            string commandString = "SELECT ident, frequency FROM ndb WHERE ident='" + (ident ?? "").Replace("'", "''") + "' AND region='" + (region ?? "").Replace("'", "''") + "'";
            using (SQLiteDataReader reader = Database.GetNavdataReader(commandString))
            {
                reader.Read();
                // Uses the first matching row and yields, for example, "ABC : 352.0".
                description = Database.SafeGetString(reader, 0) + " : " + String.Format("{0:0.0}", Convert.ToDouble(Database.SafeGetInt32(reader, 1)) / 100);
            }

            return description;
        }

        public static string FindRegion(string ident, Location location)
        {
            string region = "";
            // Ranks candidates by the summed absolute differences in longitude and latitude, in
            // degrees, and keeps the closest. Returns "" when no beacon has the ident.
            string commandString = "SELECT region, ABS(lonx - " + location.Longitude.ToString(CultureInfo.InvariantCulture) + ") +ABS(laty - " + location.Latitude.ToString(CultureInfo.InvariantCulture) + ") as test  FROM ndb WHERE IDENT='" + (ident ?? "").Replace("'", "''") + "' ORDER BY test LIMIT 1";
            using (SQLiteDataReader reader = Database.GetNavdataReader(commandString))
            {
                if (reader.Read())
                {
                    region = Database.SafeGetString(reader, 0);
                }
            }

            return region;
        }

        /// <summary>
        /// Filters by a lat/lon bounding box, so corners beyond range are included.
        /// </summary>
        public static List<Ndb> GetNearNdbs(Location location, int range)
        {
            List<Ndb> NDBs = new List<Ndb>();
            BoundingBox boundingBox = BoundingBox.GetBoundingBox(location, range);
            // All four edges are inclusive, and range goes straight to BoundingBox.GetBoundingBox.
            string whereClause = "WHERE laty >= " + boundingBox.MinPoint.Latitude.ToString(CultureInfo.InvariantCulture) + " AND laty <= " + boundingBox.MaxPoint.Latitude.ToString(CultureInfo.InvariantCulture) + " AND lonx >= " + boundingBox.MinPoint.Longitude.ToString(CultureInfo.InvariantCulture) + " AND lonx <= " + boundingBox.MaxPoint.Longitude.ToString(CultureInfo.InvariantCulture);
            string commandString = "SELECT ndb_id, ident, name, type, frequency, range, mag_var, laty, lonx FROM ndb " + whereClause;
            using (SQLiteDataReader reader = Database.GetNavdataReader(commandString))
            {
                while (reader.Read())
                {
                    NDBs.Add(new Ndb(reader));
                }
            }

            return NDBs;
        }
    }
}
