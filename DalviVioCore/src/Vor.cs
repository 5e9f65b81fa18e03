/*
 * Represents a VOR-type station row from navdata and offers the same three queries as the beacon
 * class. GetDescription looks up by ident and region, FindRegion finds the nearest region for an
 * ident, and GetNearVors returns stations inside a box. It adds DmeOnly and VorOnly flags, and its
 * frequency is stored in thousandths.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;

namespace DalviVio.Core
{
    public class Vor
    {
        public int ID { get; set; }
        public string Ident { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Frequency { get; set; }
        public int Range { get; set; }
        public double MagVar { get; set; }
        public Location Location { get; set; }

        public bool DmeOnly { get; set; }
        public bool VorOnly { get; set; }

        /// <summary>
        /// Reads by position, so column 9 must be dme_only and column 10 dme_altitude, as
        /// GetNearVors selects them.
        /// </summary>
        public Vor(SQLiteDataReader reader)
        {
            ID = Database.SafeGetInt32(reader, 0);
            Ident =Database.SafeGetString(reader, 1);
            Name = Database.SafeGetString(reader, 2);
            Type = Database.SafeGetString(reader, 3);
            // 113500 becomes "113.500", using the current culture's decimal separator.
            Frequency = String.Format("{0:0.000}", Convert.ToDouble(Database.SafeGetInt32(reader, 4)) / 1000);
            Range = Database.SafeGetInt32(reader, 5);
            MagVar = Database.SafeGetDouble(reader, 6);
            Location = new Location(Database.SafeGetDouble(reader, 7), Database.SafeGetDouble(reader, 8));
            DmeOnly = Database.SafeGetBool(reader, 9);
            // VorOnly is true exactly when dme_altitude is NULL.
            VorOnly = reader.IsDBNull(10);
        }

        public static string GetDescription(string ident, string region)
        {
            string description;
            string commandString = "SELECT ident, frequency FROM vor WHERE ident='" + (ident ?? "").Replace("'", "''") + "' AND region='" + (region ?? "").Replace("'", "''") + "'";
            using (SQLiteDataReader reader = Database.GetNavdataReader(commandString))
            {
                // When no row matches, the description falls back to the ident passed in.
                if (reader.HasRows)
                {
                    reader.Read();
                    description = Database.SafeGetString(reader, 0) + " : " + String.Format("{0:0.000}", Convert.ToDouble(Database.SafeGetInt32(reader, 1)) / 1000);

                }
                else
                    description = ident;
            }
                return description;
        }

        public static string FindRegion(string ident, Location location)
        {
            string region = "";
            // Ranks same-ident stations by summed degree differences and returns "" when none
            // exists.
            string commandString = "SELECT region, ABS(lonx - " + location.Longitude.ToString(CultureInfo.InvariantCulture) + ") +ABS(laty - " + location.Latitude.ToString(CultureInfo.InvariantCulture) + ") as test  FROM vor WHERE IDENT='" + (ident ?? "").Replace("'", "''") + "' ORDER BY test LIMIT 1";
            using (SQLiteDataReader reader = Database.GetNavdataReader(commandString))
            {
                if (reader.Read())
                {
                    region = Database.SafeGetString(reader, 0);
                }
            }

            return region;
        }


        public static List<Vor> GetNearVors(Location location, int range)
        {
            List<Vor> VORs = new List<Vor>();
            BoundingBox boundingBox = BoundingBox.GetBoundingBox(location, range);
            // All four edges of the box are inclusive.
            string whereClause = "WHERE laty >= " + boundingBox.MinPoint.Latitude.ToString(CultureInfo.InvariantCulture) + " AND laty <= " + boundingBox.MaxPoint.Latitude.ToString(CultureInfo.InvariantCulture) + " AND lonx >= " + boundingBox.MinPoint.Longitude.ToString(CultureInfo.InvariantCulture) + " AND lonx <= " + boundingBox.MaxPoint.Longitude.ToString(CultureInfo.InvariantCulture);
            string commandString = "SELECT vor_id, ident, name, type, frequency, range, mag_var, laty, lonx, dme_only, dme_altitude FROM vor " + whereClause;
            using (SQLiteDataReader reader = Database.GetNavdataReader(commandString))
            {
                while (reader.Read())
                {
                    VORs.Add(new Vor(reader));
                }
            }

            return VORs;
        }
    }
}
