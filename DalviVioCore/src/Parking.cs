using System.Collections.Generic;
using System.Data.SQLite;

namespace DalviVio.Core
{
    /// <summary>
    /// One parking spot (gate, ramp, fuel...) of an airport for the pad's map. Columns must
    /// follow GetParkingSpots' SELECT order.
    /// </summary>
    public class Parking
    {
        public string Name { get; set; }
        public int Number { get; set; }
        public string Type { get; set; }
        // Heading in degrees true.
        public double Heading { get; set; }
        // Radius in feet.
        public double Radius { get; set; }
        public Location Location { get; set; }

        public Parking(SQLiteDataReader reader)
        {
            Name = Database.SafeGetString(reader, 0);
            Number = Database.SafeGetInt32(reader, 1);
            Type = Database.SafeGetString(reader, 2);
            Heading = Database.SafeGetDouble(reader, 3);
            Radius = Database.SafeGetDouble(reader, 4);
            Location = new Location(Database.SafeGetDouble(reader, 5), Database.SafeGetDouble(reader, 6));
        }

        /// <summary>
        /// All parking spots of the airport with this ident, in table order. Empty when the
        /// airport is unknown or has none.
        /// </summary>
        public static List<Parking> GetParkingSpots(string icao)
        {
            List<Parking> spots = new List<Parking>();
            string commandString = "SELECT parking.name, parking.number, parking.type, parking.heading, parking.radius, parking.laty, parking.lonx " +
                                   "FROM parking JOIN airport ON parking.airport_id=airport.airport_id " +
                                   "WHERE airport.ident=@icao ORDER BY parking.parking_id";
            using (SQLiteDataReader reader = Database.GetNavdataReader(commandString, new SQLiteParameter("@icao", (icao ?? "").ToUpperInvariant())))
            {
                while (reader.Read())
                {
                    spots.Add(new Parking(reader));
                }
            }

            return spots;
        }
    }
}
