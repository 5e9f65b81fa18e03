/*
 * Represents an airport read from the navdata SQLite database and provides the static queries that
 * find airports. The reader constructor picks a row layout by column count. The 10-column form
 * from GetNearAirports fills runway counts and derives Category. The wider form from GetAirport
 * and SearchAirport fills names, services, frequencies and bounds. GetAirport then attaches
 * runways, ILS and com rows through the Load methods, while the other queries leave those lists
 * empty. SQL is built as strings, with numbers written in the invariant culture and text quoted by
 * doubling single quotes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DalviVio.Core
{
    public class Airport
    {
        public int Id { get; set; }
        public string Ident { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
        public bool AvGas { get; set; }
        public bool JetFuel { get; set; }
        public string TowerFrequency { get; set; }
        /// <summary>
        /// Stays "0.000" unless LoadComs finds a "G" entry.
        /// </summary>
        public string GroundFrequency { get; set; } = "0.000";
        public string AtisFrequency { get; set; }
        public string AwosFrequency { get; set; }
        public string AsosFrequency { get; set; }
        public string UnicomFrequency { get; set; }
        public bool Closed { get; set; }
        public bool Military { get; set; }
        public int Altitude { get; set; }
        public double MagVar { get; set; }
        public Location Location { get; set; }
        public Location TopLeftBound { get; set; }
        public Location BottomRightBound { get; set; }
        public int Category { get; set; }
        public List<RunwayEnd> Runways { get; set; } = new List<RunwayEnd>();
        public List<Ils> Ilss { get; set; } = new List<Ils>();
        public List<Com> Coms { get; set; } = new List<Com>();
        public bool ComsA { get; set; } = true;
        public bool IlsA { get; set; } = true;
        /// <summary>
        /// HardRunways, SoftRunways, MaxRunwayLenght and Night are set only by the 10-column layout
        /// and the seven-argument constructor. The wide layout leaves them at their defaults.
        /// </summary>
        public int HardRunways;
        public int SoftRunways;
        public int MaxRunwayLenght;
        public int Helipads;
        public bool Night;
        public Airport(){}
        public Airport(int id, string ident, Location loc, double magvar, int hardRunways, int softRunways, bool night)
        {
            Id = id;
            Ident = ident;
            Location = loc;
            MagVar = magvar;
            HardRunways = hardRunways;
            SoftRunways = softRunways;
            Night = night;
        }

        public Airport(System.Data.SQLite.SQLiteDataReader reader)
        {
            // Ten columns is exactly the select list in GetNearAirports: id, ident, laty, lonx,
            // mag_var, hard, soft, light, longest runway, helipads. Any other count is treated as
            // the 22-column layout.
            if (reader.FieldCount == 10)
            {
                Id = Database.SafeGetInt32(reader, 0);
                Ident = Database.SafeGetString(reader, 1);
                Location = new Location(Database.SafeGetDouble(reader, 2), Database.SafeGetDouble(reader, 3));
                MagVar = Database.SafeGetDouble(reader, 4);
                HardRunways = Database.SafeGetInt32(reader, 5);
                SoftRunways = Database.SafeGetInt32(reader, 6);
                // Column 7 is num_runway_light, so any lit runway marks the airport as Night.
                Night = Database.SafeGetInt32(reader, 7) > 0;
                MaxRunwayLenght = Database.SafeGetInt32(reader, 8);
                Helipads = Database.SafeGetInt32(reader, 9);
                // Must run after HardRunways and MaxRunwayLenght are read, since GetCategory uses
                // both.
                Category = GetCategory();
            }
            else
            {
                Id = Database.SafeGetInt32(reader, 0);
                Ident = Database.SafeGetString(reader, 1);
                Name = Database.SafeGetString(reader, 2);
                City = Database.SafeGetString(reader, 3);
                AvGas = Database.SafeGetInt32(reader, 4) > 0;
                JetFuel = Database.SafeGetInt32(reader, 5) > 0;
                // The stored value is an integer divided by 1000 and shown with three decimals.
                // For example, 118700 becomes "118.700".
                TowerFrequency = string.Format("{0:0.000}", Convert.ToDouble(Database.SafeGetInt32(reader, 6)) / 1000);
                AtisFrequency = string.Format("{0:0.000}", Convert.ToDouble(Database.SafeGetInt32(reader, 7)) / 1000);
                AwosFrequency = string.Format("{0:0.000}", Convert.ToDouble(Database.SafeGetInt32(reader, 8)) / 1000);
                AsosFrequency = string.Format("{0:0.000}", Convert.ToDouble(Database.SafeGetInt32(reader, 9)) / 1000);
                UnicomFrequency = string.Format("{0:0.000}", Convert.ToDouble(Database.SafeGetInt32(reader, 10)) / 1000);
                Closed = Database.SafeGetInt32(reader, 11) > 0;
                Military = Database.SafeGetInt32(reader, 12) > 0;
                Altitude = Database.SafeGetInt32(reader, 13);
                MagVar = Database.SafeGetDouble(reader, 14);
                // In the wide query column 15 is lonx and 16 is laty, so the arguments are taken
                // out of column order.
                Location = new Location(Database.SafeGetDouble(reader, 16), Database.SafeGetDouble(reader, 15));
                // Columns 17 to 20 are left_lonx, top_laty, right_lonx and bottom_laty, so each
                // corner pairs one longitude edge with one latitude edge.
                double topLeftBoundLonx = Database.SafeGetDouble(reader, 17);
                double topLeftBoundLaty = Database.SafeGetDouble(reader, 18);
                double bottomRightBoundLonx = Database.SafeGetDouble(reader, 19);
                double bottomRightBoundLaty = Database.SafeGetDouble(reader, 20);
                Helipads = Database.SafeGetInt32(reader, 21);
                // Latitude first, as for Location above.
                TopLeftBound = new Location(topLeftBoundLaty, topLeftBoundLonx);
                BottomRightBound = new Location(bottomRightBoundLaty, bottomRightBoundLonx);
            }
        }
        /// <summary>
        /// Airports with no hard runway are 0; otherwise the longest runway decides. For example,
        /// 3500 gives 1, 5000 gives 2 and 9001 gives 3. The final branch is reached only by a
        /// negative HardRunways.
        /// </summary>
        public int GetCategory()
        {
            if (HardRunways == 0)
                return 0;
            else if (HardRunways >= 1 && MaxRunwayLenght <= 3500)
                return 1;
            else if (HardRunways >= 1 && MaxRunwayLenght > 3500 && MaxRunwayLenght <= 9000)
                return 2;
            else if (HardRunways >= 1 && MaxRunwayLenght > 9000)
                return 3;
            else
                return 0;
        }
        public void LoadRunways()
        {
            // Passes MagVar, so it must be called after MagVar has been filled.
            Runways = RunwayEnd.LoadRunways(Id, MagVar);
        }
        public void LoadIls()
        {
            Ilss = Ils.LoadIls(Ident);
        }
        public void LoadComs()
        {
            // Replaces any previously loaded list. Only "G" entries are used here, and if there
            // are several, the last one read sets GroundFrequency.
            Coms = Com.LoadComs(Id);
            foreach (Com com in Coms)
            {
                switch (com.Type)
                {
                    case "G": // Ground
                        GroundFrequency = com.Frequency;
                        break;
                }
            }
        }
        /// <summary>
        /// Ranks airports by the sum of absolute latitude and longitude differences in degrees, not
        /// by great-circle distance. The returned distance is that sum: an airport 1° north and 2°
        /// east scores 3.
        /// </summary>
        public static (string, double) GetNearestAirport(Location location)
        {
            string ident = "";
            double distance = -1;
            string query = "SELECT ident, ABS(lonx - "+ location.Longitude.ToString(CultureInfo.InvariantCulture) + ") + ABS(laty - "+ location.Latitude.ToString(CultureInfo.InvariantCulture) + ") as test" + 
                            "  FROM airport ORDER BY test LIMIT 1";
            using (System.Data.SQLite.SQLiteDataReader reader = Database.GetNavdataReader(query))
            {
                reader.Read();
                ident = Database.SafeGetString(reader, 0);
                distance = Database.SafeGetDouble(reader, 1);
            }
            return (ident, distance);
        }

        /// <summary>
        /// An exact ident match is tried first through GetAirport and returned alone, fully loaded.
        /// Otherwise city and name are searched as substrings, ordered by ident, without runways,
        /// ILS or coms.
        /// </summary>
        public static List<Airport> SearchAirport(string search)
        {
            List<Airport> airports = new List<Airport>();
            var apt = GetAirport(search);
            if (apt != null)
            {
                airports.Add(apt);
                return airports;
            }

            // Doubling quotes keeps the text inside the SQL literal. The LIKE wildcards % and _
            // typed by the user still act as wildcards.
            string escapedSearch = search.Replace("'", "''");
            using (System.Data.SQLite.SQLiteDataReader reader = Database.GetNavdataReader("SELECT airport.airport_id, ident, airport.name, city, has_avgas, has_jetfuel, tower_frequency, " +
                                                                                        $"atis_frequency, awos_frequency, asos_frequency, unicom_frequency, is_closed, is_military, " +
                                                                                        $"altitude, mag_var, lonx, laty, left_lonx, top_laty, right_lonx, bottom_laty, num_helipad " +
                                                                                        $"FROM airport WHERE city LIKE '%{escapedSearch}%' OR name LIKE '%{escapedSearch}%' ORDER BY ident"))
            {
                while (reader.Read())
                {
                    Airport airport = new Airport(reader);
                    airports.Add(airport);
                }
            }

            return airports;
        }
        /// <summary>
        /// The ident is upper-cased before matching. Null is returned when no row matches, and only
        /// the first row is used if there are several.
        /// </summary>
        public static Airport GetAirport(string icao)
        {
            Airport airport;
            using (System.Data.SQLite.SQLiteDataReader reader = Database.GetNavdataReader("SELECT airport.airport_id, ident, airport.name, city, has_avgas, has_jetfuel, tower_frequency, " +
                                                                                        $"atis_frequency, awos_frequency, asos_frequency, unicom_frequency, is_closed, is_military, " +
                                                                                        $"altitude, mag_var, lonx, laty, left_lonx, top_laty, right_lonx, bottom_laty, num_helipad " +
                                                                                        $"FROM airport WHERE ident='{icao.ToUpper().Replace("'", "''")}'"))
            {
                if (!reader.HasRows)
                {
                    return null;
                }

                reader.Read();
                airport = new Airport(reader);
            }
            // Runs after the reader is disposed, so each Load opens its own query.
            airport.LoadRunways();
            airport.LoadIls();
            airport.LoadComs();
            return airport;
        }
        /// <summary>
        /// Selects airports inside a BoundingBox around location and range, joining every enabled
        /// filter with AND. Flags can contradict each other: hard and onlySoft together require
        /// num_runway_hard &gt; 0 and = 0, giving no rows.
        /// </summary>
        public static List<Airport> GetNearAirports(Location location, int range, bool hard, bool ils, bool weatherStation, bool night, bool controlled, bool helipad, bool onlySoft)
        {
            List<Airport> airports = new List<Airport>();

            BoundingBox boundingBox = BoundingBox.GetBoundingBox(location, range);
            List<string> options = new List<string>();
            // Always applied, so airports with neither runways nor helipads never appear.
            options.Add("(num_runways > 0 OR num_helipad > 0)");

            if (hard)
            {
                options.Add("num_runway_hard > 0");
            }

            if (ils)
            {
                options.Add("num_runway_end_ils > 0");
            }

            if (onlySoft)
            {
                options.Add("num_runway_hard = 0");
            }

            if (helipad)
            {
                options.Add("num_helipad > 0");
            }

            if (weatherStation)
            {
                options.Add("(atis_frequency > 0 OR awos_frequency > 0 OR asos_frequency > 0)");
            }

            if (night)
            {
                options.Add("num_runway_light > 0");
            }

            if (controlled)
            {
                // This condition refers to the com table, which is only joined in the controlled
                // branch below.
                options.Add("com.type = 'T'");
            }

            string whereClause = "WHERE laty >= " + boundingBox.MinPoint.Latitude.ToString(CultureInfo.InvariantCulture) +
                            " AND laty <= " + boundingBox.MaxPoint.Latitude.ToString(CultureInfo.InvariantCulture) +
                            " AND lonx >= " + boundingBox.MinPoint.Longitude.ToString(CultureInfo.InvariantCulture) +
                            " AND lonx <= " + boundingBox.MaxPoint.Longitude.ToString(CultureInfo.InvariantCulture);
            for (int i = 0; i < options.Count; i++)
            {
                whereClause += $" AND {options[i]}";
            }

            string query;
            // The non-controlled query reads the airport table alone.
            if (!controlled)
            {
                query = @"SELECT airport_id, ident, laty, lonx, mag_var, num_runway_hard, num_runway_soft, num_runway_light, longest_runway_length, num_helipad FROM airport " + whereClause;
            }
            else
            {
                // airport_id is qualified here because com also has an airport_id column, as the
                // join condition shows.
                query = @"SELECT airport.airport_id, ident, laty, lonx, mag_var, num_runway_hard, num_runway_soft, num_runway_light, longest_runway_length, num_helipad FROM airport " +
                          "JOIN com ON airport.airport_id=com.airport_id " + whereClause;
            }

            using (System.Data.SQLite.SQLiteDataReader reader = Database.GetNavdataReader(query))
            {
                while (reader.Read())
                {
                    // The select list has 10 columns, so the short reader layout is used.
                    airports.Add(new Airport(reader));
                }
            }

            return airports;
        }
    }
}
