/*
 * Holds the map display settings stored in the filters table of the application's own database,
 * separate from navdata. The parameterless constructor, and GetFilters through it, read the table.
 * Save writes every property back, and Reset rewrites the stored defaults without changing
 * instances already loaded. Booleans are written through BoolToInt and read with SafeGetBool by
 * column position 0 to 18.
 */
using System.Data.SQLite;

namespace DalviVio.Core
{
    public class Filters
    {
        public bool Plane { get; set; }
        public bool Airports { get; set; }
        public bool Icao { get; set; }
        public bool HardRunways { get; set; }
        public bool SoftRunways { get; set; }
        public bool Helipad { get; set; }
        public bool Ils { get; set; }
        public bool WeatherStation { get; set; }
        public bool NightLight { get; set; }
        public int AirportRange { get; set; }
        public bool Vor { get; set; }
        public bool Ndb { get; set; }
        public int NavaidsRange { get; set; }
        public bool Waypoints { get; set; }
        public bool Poi { get; set; }
        public int PoisRange { get; set; }
        public bool Heading { get; set; }
        public bool AircraftInfo { get; set; }
        public bool Controlled { get; set; }

        public Filters()
        {
            read();
        }

        /// <summary>
        /// Reads by position, in the same order as read(). Columns 17 and 18 are SoftRunways and
        /// Helipad, so the table's column order must keep that sequence.
        /// </summary>
        public Filters(SQLiteDataReader reader)
        {
            Plane = Database.SafeGetBool(reader, 0);
            Airports = Database.SafeGetBool(reader, 1);
            Icao = Database.SafeGetBool(reader, 2);
            HardRunways = Database.SafeGetBool(reader, 3);
            Ils = Database.SafeGetBool(reader, 4);
            WeatherStation = Database.SafeGetBool(reader, 5);
            NightLight = Database.SafeGetBool(reader, 6);
            AirportRange = Database.SafeGetInt32(reader, 7);
            Vor = Database.SafeGetBool(reader, 8);
            Ndb = Database.SafeGetBool(reader, 9);
            NavaidsRange = Database.SafeGetInt32(reader, 10);
            Waypoints = Database.SafeGetBool(reader, 11);
            Poi = Database.SafeGetBool(reader, 12);
            PoisRange = Database.SafeGetInt32(reader, 13);
            Heading = Database.SafeGetBool(reader, 14);
            AircraftInfo = Database.SafeGetBool(reader, 15);
            Controlled = Database.SafeGetBool(reader, 16);
            SoftRunways = Database.SafeGetBool(reader, 17);
            Helipad = Database.SafeGetBool(reader, 18);
        }
        /// <summary>
        /// Every row is read in turn, so with several rows the last one wins. With none, all
        /// properties keep false or 0.
        /// </summary>
        private void read()
        {
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT * FROM filters"))
            {
                while (reader.Read())
                {
                    Plane = Database.SafeGetBool(reader, 0);
                    Airports = Database.SafeGetBool(reader, 1);
                    Icao = Database.SafeGetBool(reader, 2);
                    HardRunways = Database.SafeGetBool(reader, 3);
                    Ils = Database.SafeGetBool(reader, 4);
                    WeatherStation = Database.SafeGetBool(reader, 5);
                    NightLight = Database.SafeGetBool(reader, 6);
                    AirportRange = Database.SafeGetInt32(reader, 7);
                    Vor = Database.SafeGetBool(reader, 8);
                    Ndb = Database.SafeGetBool(reader, 9);
                    NavaidsRange = Database.SafeGetInt32(reader, 10);
                    Waypoints = Database.SafeGetBool(reader, 11);
                    Poi = Database.SafeGetBool(reader, 12);
                    PoisRange = Database.SafeGetInt32(reader, 13);
                    Heading = Database.SafeGetBool(reader, 14);
                    AircraftInfo = Database.SafeGetBool(reader, 15);
                    Controlled = Database.SafeGetBool(reader, 16);
                    SoftRunways = Database.SafeGetBool(reader, 17);
                    Helipad = Database.SafeGetBool(reader, 18);
                }
            }
        }
        private void update()
        {
            // The UPDATE has no WHERE clause, so every row in filters receives these values. Range
            // integers are inserted directly.
            Database.DalviVioWrite($"UPDATE filters SET plane={Database.BoolToInt(Plane)}, airport={Database.BoolToInt(Airports)}, icao={Database.BoolToInt(Icao)}, " +
                                                                    $"hardRunway={Database.BoolToInt(HardRunways)}, ils={Database.BoolToInt(Ils)}, " +
                                                                    $"weatherStation={Database.BoolToInt(WeatherStation)}, nightLights={Database.BoolToInt(NightLight)}, " +
                                                                    $"airportRange={AirportRange}, vor={Database.BoolToInt(Vor)}, ndb={Database.BoolToInt(Ndb)}, " +
                                                                    $"navaidsRange={NavaidsRange}, waypoints={Database.BoolToInt(Waypoints)}, " +
                                                                    $"poi={Database.BoolToInt(Poi)}, poisRange={PoisRange}, heading={Database.BoolToInt(Heading)}, aircraftInfo={Database.BoolToInt(AircraftInfo)}, controlled={Database.BoolToInt(Controlled)}, softRunway={Database.BoolToInt(SoftRunways)}, helipad={Database.BoolToInt(Helipad)}");
        }
        public void Save()
        {
            update();
        }
        public static Filters GetFilters()
        {
            return new Filters();
        }
        /// <summary>
        /// Defaults are airport, plane and icao on, heading and aircraftInfo on, airportRange 100,
        /// and navaidsRange and poisRange 200. Call GetFilters afterwards to see them.
        /// </summary>
        public static void Reset()
        {
            Database.DalviVioWrite("UPDATE filters SET plane=1, airport=1, icao=1, hardRunway=0, ils=0, " +
                                                    "weatherStation=0, nightLights=0, airportRange=100, vor=0, ndb=0, navaidsRange=200, " +
                                                    "waypoints=0, poi=0, poisRange=200, heading=1, aircraftInfo=1, controlled=0, softRunway=0, helipad=0;");
        }
    }
}
