/*
 * Stores points of interest in a separate pois database. Install replaces the whole table from a
 * comma-separated file, one row per line, then stamps a version. LoadAllPois returns the points
 * inside a box around a location. The four-argument constructor writes itself to the database,
 * which is how Install inserts rows; the other constructors only build objects.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DalviVio.Core
{
    public class Poi
    {
        public int Id { get; set; }
        public Location Location { get; set; }
        public string Name { get; set; }

        public Poi(string name, Location loc)
        {
            Name = name;
            Location = loc;
        }

        public Poi(string name, double lat, double lng)
        {
            Name = name;
            Location = new Location(lat, lng);
        }

        /// <summary>
        /// Calls Save, so constructing with an id inserts a row.
        /// </summary>
        public Poi(int id, string name, double lat, double lng)
        {
            Id = id;
            Name = name;
            Location = new Location(lat, lng);
            Save();
        }

        public void Save()
        {
            // Quotes in the name are doubled and coordinates use the invariant culture. Id is an
            // int, so it needs no quoting.
            Database.PoisWrite(string.Format("INSERT INTO pois (id, name, lat, lng) VALUES({0}, '{1}',{2},{3})", Id, Name.Replace("'", "''"), Location.Latitude.ToString(CultureInfo.InvariantCulture), Location.Longitude.ToString(CultureInfo.InvariantCulture)));
        }

        public static List<Poi> LoadAllPois(Location location, int range)
        {
            List<Poi> pois = new List<Poi>();

            BoundingBox boundingBox = BoundingBox.GetBoundingBox(location, range);
            string whereClause = "WHERE lat >= " + boundingBox.MinPoint.Latitude.ToString(CultureInfo.InvariantCulture) + " AND lat <= " + boundingBox.MaxPoint.Latitude.ToString(CultureInfo.InvariantCulture) + " AND lng >= " + boundingBox.MinPoint.Longitude.ToString(CultureInfo.InvariantCulture) + " AND lng <= " + boundingBox.MaxPoint.Longitude.ToString(CultureInfo.InvariantCulture);
            // Only name, lat and lng are selected, so the returned Pois keep Id 0.
            string commandString = "SELECT name, lat, lng FROM pois " + whereClause;
            
            using (SQLiteDataReader reader = Database.GetPoisReader(commandString))
            {
                while (reader.Read())
                {
                    Poi poi = new Poi(Database.SafeGetString(reader, 0), Database.SafeGetDouble(reader, 1), Database.SafeGetDouble(reader, 2));
                    pois.Add(poi);
                }
            }

            return pois;
        }

        public static void Install(string file, string number)
        {
            // Each line is split on every comma and read as id, name, lat, lng with '.' decimals.
            // A line that fails to parse throws after the table has already been cleared.
            List<string> lines = File.ReadLines(file).ToList();

            Database.PoisWrite("DELETE FROM pois WHERE true");

            foreach (string line in lines)
            {
                string[] fields = line.Split(',');
                new Poi(int.Parse(fields[0]), fields[1], double.Parse(fields[2], CultureInfo.InvariantCulture), double.Parse(fields[3], CultureInfo.InvariantCulture));
            }


            // The version is written only after every line was inserted.
            Database.PoisWrite("UPDATE version SET version='" + (number ?? "").Replace("'", "''") + "' WHERE true");
        }
    }
}
