using System.Collections.Generic;
using System.Data.SQLite;

namespace DalviVio.Core
{
    /// <summary>
    /// One taxi path segment of an airport, drawn on the pad's map as a line from Start to End.
    /// Columns must follow GetTaxiways' SELECT order.
    /// </summary>
    public class Taxiway
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Surface { get; set; }
        // Width in feet.
        public double Width { get; set; }
        public Location Start { get; set; }
        public Location End { get; set; }

        public Taxiway(SQLiteDataReader reader)
        {
            Type = Database.SafeGetString(reader, 0);
            Name = Database.SafeGetString(reader, 1);
            Surface = Database.SafeGetString(reader, 2);
            Width = Database.SafeGetDouble(reader, 3);
            Start = new Location(Database.SafeGetDouble(reader, 4), Database.SafeGetDouble(reader, 5));
            End = new Location(Database.SafeGetDouble(reader, 6), Database.SafeGetDouble(reader, 7));
        }

        /// <summary>
        /// All taxi paths of the airport with this ident, in table order. Empty when the airport
        /// is unknown or has none.
        /// </summary>
        public static List<Taxiway> GetTaxiways(string icao)
        {
            List<Taxiway> taxiways = new List<Taxiway>();
            string commandString = "SELECT taxi_path.type, taxi_path.name, taxi_path.surface, taxi_path.width, taxi_path.start_laty, taxi_path.start_lonx, taxi_path.end_laty, taxi_path.end_lonx " +
                                   "FROM taxi_path JOIN airport ON taxi_path.airport_id=airport.airport_id " +
                                   "WHERE airport.ident=@icao ORDER BY taxi_path.taxi_path_id";
            using (SQLiteDataReader reader = Database.GetNavdataReader(commandString, new SQLiteParameter("@icao", (icao ?? "").ToUpperInvariant())))
            {
                while (reader.Read())
                {
                    taxiways.Add(new Taxiway(reader));
                }
            }

            return taxiways;
        }
    }
}
