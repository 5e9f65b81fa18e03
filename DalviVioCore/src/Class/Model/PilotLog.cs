/*
 * Maps pilot book rows to objects and back through SQLite. A log started by the public constructor
 * collects track points through AddWaypoint and is then written by Save, which first fills in the
 * arrival details and sums the distance. The private reader constructor reads columns by position,
 * so it must follow the order of the columns constant. Static helpers list the book, load tracks
 * from fpwaypoints by flightId, total the flights, distance and time, and delete an entry together
 * with its track.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace DalviVio.Core.Class.Model
{
    /// <summary>
    /// A pilot book entry (a row of pilotbook) with its track (rows of fpwaypoints).
    /// </summary>
    public class PilotLog
    {
        /// <summary>
        /// A point of the flown track.
        /// </summary>
        public class TrackPoint
        {
            public Location Location { get; set; }
            /// <summary>
            /// Save stores the altitude rounded to an int, and loadTrack reads it back as an int,
            /// so any fraction does not survive a round trip.
            /// </summary>
            public double Altitude { get; set; }
        }

        /// <summary>
        /// Each position in this list is the index the reader constructor uses. Save removes the
        /// leading "id, " with Substring(4), so the insert leaves the id for the database to
        /// assign.
        /// </summary>
        private const string columns = "id, aircraft, departure_icao, departure_name, departure_lat, departure_lng, arrival_icao, arrival_name, arrival_lat, " +
            "arrival_lng, smoothness, speed, takeoff_time, landing_time, distance, altmax, hdg, winddir, windspeed, pressure, temperature";

        public int Id { get; set; }
        public string Aircraft { get; set; }
        public string Departure { get; set; }
        public string DepartureName { get; set; }
        public Location DepartureLocation { get; set; }
        public string Arrival { get; set; }
        public string ArrivalName { get; set; }
        public Location ArrivalLocation { get; set; }
        public double Smoothness { get; set; }
        public double Speed { get; set; }
        /// <summary>
        /// Takeoff and Landing are stored as integers through Database.DateTimeToInt and read back
        /// with SafeGetDate.
        /// </summary>
        public DateTime Takeoff { get; set; }
        public DateTime Landing { get; set; }
        public double Distance { get; set; }
        public int AltMax { get; set; }
        public int Heading { get; set; }
        public int Winddir { get; set; }
        public int Windspeed { get; set; }
        public int Pressure { get; set; }
        public int Temp { get; set; }
        /// <summary>
        /// Empty for logs loaded by GetAllPilotLogs. It is filled by AddWaypoint while flying, or
        /// from the database by loadTrack.
        /// </summary>
        public List<TrackPoint> Track { get; set; } = new List<TrackPoint>();

        /// <summary>
        /// Starts a log at the departure airport, taking its name and position from the navdata.
        /// </summary>
        public PilotLog(string aircraftModel, string departureIcao)
        {
            Aircraft = aircraftModel;
            Departure = departureIcao;
            // An ICAO code not found in the navdata gives null, which leaves an empty name and (0,
            // 0) as the departure position.
            Airport airport = Airport.GetAirport(departureIcao);
            DepartureName = airport?.Name ?? "";
            DepartureLocation = airport?.Location ?? new Location(0, 0);
        }

        private PilotLog(SQLiteDataReader reader)
        {
            Id = Database.SafeGetInt32(reader, 0);
            Aircraft = Database.SafeGetString(reader, 1);
            Departure = Database.SafeGetString(reader, 2);
            DepartureName = Database.SafeGetString(reader, 3);
            DepartureLocation = new Location(Database.SafeGetDouble(reader, 4), Database.SafeGetDouble(reader, 5));
            Arrival = Database.SafeGetString(reader, 6);
            ArrivalName = Database.SafeGetString(reader, 7);
            ArrivalLocation = new Location(Database.SafeGetDouble(reader, 8), Database.SafeGetDouble(reader, 9));
            Smoothness = Database.SafeGetDouble(reader, 10);
            Speed = Database.SafeGetDouble(reader, 11);
            Takeoff = Database.SafeGetDate(reader, 12);
            Landing = Database.SafeGetDate(reader, 13);
            Distance = Database.SafeGetDouble(reader, 14);
            AltMax = Database.SafeGetInt32(reader, 15);
            Heading = Database.SafeGetInt32(reader, 16);
            Winddir = Database.SafeGetInt32(reader, 17);
            Windspeed = Database.SafeGetInt32(reader, 18);
            Pressure = Database.SafeGetInt32(reader, 19);
            Temp = Database.SafeGetInt32(reader, 20);
        }

        public void AddWaypoint(Location location, double altitude)
        {
            Track.Add(new TrackPoint { Location = location, Altitude = altitude });
        }

        /// <summary>
        /// Stores the entry, its distance along the track and the track; Id is then the new row's.
        /// </summary>
        public void Save()
        {
            // Arrival should be set before Save; a null Arrival is looked up as an empty code.
            // Without an airport match, the arrival position falls back to the last track point,
            // or to (0, 0) if the track is empty.
            Airport airport = Airport.GetAirport(Arrival ?? "");
            ArrivalName = airport?.Name ?? "";
            ArrivalLocation = airport?.Location ?? Track.LastOrDefault()?.Location ?? new Location(0, 0);
            Distance = 0;
            // Sums the legs between consecutive points: points A, B and C give AB + BC. With zero
            // or one point the distance stays 0. Any Distance set before Save is overwritten.
            for (int i = 1; i < Track.Count; i++)
            {
                Distance += Geolocation.GetDistanceInNM(Track[i - 1].Location, Track[i].Location);
            }
            // The insert and last_insert_rowid() run in a single command, so the reader's first
            // row holds the new entry's id. The track rows below need that id.
            using (SQLiteDataReader reader = Database.GetDalviVioReader("INSERT INTO pilotbook (" + columns.Substring(4) + ") VALUES(@aircraft, @dep, @depName, " +
                "@depLat, @depLng, @arr, @arrName, @arrLat, @arrLng, @smoothness, @speed, @takeoff, @landing, @distance, @altmax, @hdg, @winddir, " +
                "@windspeed, @pressure, @temp); SELECT last_insert_rowid();",
                new SQLiteParameter("@aircraft", Aircraft), new SQLiteParameter("@dep", Departure), new SQLiteParameter("@depName", DepartureName),
                new SQLiteParameter("@depLat", DepartureLocation.Latitude), new SQLiteParameter("@depLng", DepartureLocation.Longitude),
                new SQLiteParameter("@arr", Arrival), new SQLiteParameter("@arrName", ArrivalName),
                new SQLiteParameter("@arrLat", ArrivalLocation.Latitude), new SQLiteParameter("@arrLng", ArrivalLocation.Longitude),
                new SQLiteParameter("@smoothness", Smoothness), new SQLiteParameter("@speed", Speed),
                new SQLiteParameter("@takeoff", Database.DateTimeToInt(Takeoff)), new SQLiteParameter("@landing", Database.DateTimeToInt(Landing)),
                new SQLiteParameter("@distance", Distance), new SQLiteParameter("@altmax", AltMax), new SQLiteParameter("@hdg", Heading),
                new SQLiteParameter("@winddir", Winddir), new SQLiteParameter("@windspeed", Windspeed),
                new SQLiteParameter("@pressure", Pressure), new SQLiteParameter("@temp", Temp)))
            {
                reader.Read();
                Id = Database.SafeGetInt32(reader, 0);
            }
            // Each point becomes one fpwaypoints row keyed by the new Id. loadTrack reads the rows
            // back in insertion order.
            foreach (TrackPoint point in Track)
            {
                // Math.Round rounds halves to even, so 1234.5 is stored as 1234 and 1234.6 as
                // 1235.
                Database.DalviVioWrite("INSERT INTO fpwaypoints (flightId, lat, lng, alt) VALUES(@id, @lat, @lng, @alt)", new SQLiteParameter("@id", Id),
                    new SQLiteParameter("@lat", point.Location.Latitude), new SQLiteParameter("@lng", point.Location.Longitude),
                    new SQLiteParameter("@alt", (int)Math.Round(point.Altitude)));
            }
        }

        /// <summary>
        /// Where the last logged flight ended; (0, 0) while the pilot book is empty.
        /// </summary>
        public static Location GetLastLocation()
        {
            // The highest id is taken as the most recent flight.
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT arrival_lat, arrival_lng FROM pilotbook ORDER BY id DESC LIMIT 1"))
            {
                return reader.Read() ? new Location(Database.SafeGetDouble(reader, 0), Database.SafeGetDouble(reader, 1)) : new Location(0, 0);
            }
        }

        /// <summary>
        /// The pilot book, newest first, without tracks.
        /// </summary>
        public static List<PilotLog> GetAllPilotLogs()
        {
            List<PilotLog> logs = new List<PilotLog>();
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT " + columns + " FROM pilotbook ORDER BY id DESC"))
            {
                while (reader.Read())
                {
                    logs.Add(new PilotLog(reader));
                }
            }
            return logs;
        }

        /// <summary>
        /// Every entry with its track.
        /// </summary>
        public static List<PilotLog> GetAllPilotLogsWithTracks()
        {
            List<PilotLog> logs = GetAllPilotLogs();
            logs.ForEach(l => l.loadTrack());
            return logs;
        }

        /// <summary>
        /// One entry with its track; null when there is no such entry.
        /// </summary>
        public static PilotLog GetPilotLog(int id)
        {
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT " + columns + " FROM pilotbook WHERE id=@id", new SQLiteParameter("@id", id)))
            {
                if (!reader.Read())
                {
                    return null;
                }
                PilotLog log = new PilotLog(reader);
                log.loadTrack();
                return log;
            }
        }

        private void loadTrack()
        {
            // Ordering by rowid returns the points in the order Save inserted them.
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT lat, lng, alt FROM fpwaypoints WHERE flightId=@id ORDER BY rowid", new SQLiteParameter("@id", Id)))
            {
                while (reader.Read())
                {
                    AddWaypoint(new Location(Database.SafeGetDouble(reader, 0), Database.SafeGetDouble(reader, 1)), Database.SafeGetInt32(reader, 2));
                }
            }
        }

        public static int GetTotalFlightNumber()
        {
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT COUNT(*) FROM pilotbook"))
            {
                // COUNT(*) always yields exactly one row, so a single Read is enough.
                reader.Read();
                return Database.SafeGetInt32(reader, 0);
            }
        }

        /// <summary>
        /// Nautical miles flown, rounded.
        /// </summary>
        public static int GetTotalFlightDistance()
        {
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT SUM(distance) FROM pilotbook"))
            {
                reader.Read();
                // Math.Round rounds halves to even, so a total of 1234.5 nm is reported as 1234.
                return (int)Math.Round(Database.SafeGetDouble(reader, 0));
            }
        }

        /// <summary>
        /// Time flown, as hours:minutes.
        /// </summary>
        public static string GetTotalFlightTime()
        {
            // Loads every entry and adds up Landing − Takeoff. For example, 1 h 30 plus 2 h 45
            // gives "4:15". Hours are truncated by the int cast and minutes are padded, so 61
            // minutes gives "1:01".
            TimeSpan total = TimeSpan.Zero;
            foreach (PilotLog log in GetAllPilotLogs())
            {
                total += log.Landing - log.Takeoff;
            }
            return (int)total.TotalHours + ":" + total.Minutes.ToString("D2");
        }

        public static void DeleteFlightLog(int id)
        {
            // One command removes the entry and its track rows, both matched by the same id.
            Database.DalviVioWrite("DELETE FROM pilotbook WHERE id=@id; DELETE FROM fpwaypoints WHERE flightId=@id", new SQLiteParameter("@id", id));
        }
    }
}
