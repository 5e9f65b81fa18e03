/*
 * Represents one leg of a bushtrip as a row of the legs table: its airports, its completion flag
 * and the pilot log id that completed it. Rows are loaded from the local store by id or by
 * bushtrip, or copied from the bushtrip source store by Upgrade, which resets progress and inserts
 * only legs whose Guid is missing. Distance is computed from the airports at construction and is
 * not stored. update writes back only completion state, and LoadFpl reads the leg's flight plan
 * from a folder named after its bushtrip.
 */
using DalviVio.Core.Class.Util;
using DalviVio.Core.Model;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace DalviVio.Core.Class.Model
{
    public class Leg
    {
        public int Id { get; set; }
        public int BushtripId { get; set; }
        public string Departure { get; set; }
        public string Arrival { get; set; }

        public string Name { get; set; }

        public bool Completed { get; set; }

        public int PilotBookId { get; set; }

        public int Distance { get; set; }

        public System.Guid Guid { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Column order: 0 id, 1 guid, 2 bushtripId, 3 departure, 4 arrival, 5 name, 6 file name, 7
        /// completed, 8 pilot book id. With upgrade set, columns 7 and 8 are not read, so copied
        /// legs start as not completed and have no log.
        /// </summary>
        public Leg (SQLiteDataReader reader, bool upgrade)
        {
            this.Id = Database.SafeGetInt32(reader, 0);
            this.Guid = System.Guid.Parse(Database.SafeGetString(reader, 1));
            this.BushtripId = Database.SafeGetInt32(reader, 2);
            this.Departure = Database.SafeGetString(reader, 3);
            this.Arrival = Database.SafeGetString(reader, 4);
            this.Name = Database.SafeGetString(reader, 5);
            this.FileName = Database.SafeGetString(reader, 6);
            if (!upgrade)
            {
                this.Completed = Database.SafeGetBool(reader, 7);
                this.PilotBookId = Database.SafeGetInt32(reader, 8);
            } else
            {
                this.Completed = false;
                this.PilotBookId = 0;
            }

            Airport departureAirport = Airport.GetAirport(this.Departure);
            Airport arrivalAirport = Airport.GetAirport(this.Arrival);

            // Distance stays 0 when either airport is unknown; otherwise Math.Round rounds half to
            // even, so 12.5 NM gives 12.
            if(departureAirport != null && arrivalAirport != null)
            {
                this.Distance = (int) Math.Round(Geolocation.GetDistanceInNM(departureAirport.Location, arrivalAirport.Location));
            }
        }

        /// <summary>
        /// When no row has this id, Id is set to 0 and every other field keeps its default, so
        /// callers can test Id. Distance is not computed on this path.
        /// </summary>
        public Leg(int id)
        {
            using (var reader = Database.GetDalviVioReader(string.Format("SELECT * FROM legs WHERE id={0}", id)))
            {
                if (reader.HasRows)
                {
                    reader.Read();

                    this.Id = Database.SafeGetInt32(reader, 0);
                    this.Guid = System.Guid.Parse(Database.SafeGetString(reader, 1));
                    this.BushtripId = Database.SafeGetInt32(reader, 2);
                    this.Departure = Database.SafeGetString(reader, 3);
                    this.Arrival = Database.SafeGetString(reader, 4);
                    this.Name = Database.SafeGetString(reader, 5);
                    this.FileName = Database.SafeGetString(reader, 6);
                    this.Completed = Database.SafeGetBool(reader, 7);
                    this.PilotBookId = Database.SafeGetInt32(reader, 8);
                }
                else
                {
                    this.Id = 0;
                }
            }
        }

        public void create() {

            // Name must not be null here, because unlike the other text fields it is escaped
            // without a null check.
            Database.DalviVioWrite(string.Format("INSERT INTO legs VALUES(NULL, '{0}',{1}, '{2}', '{3}', '{4}', '{5}', {6}, {7})", this.Guid, this.BushtripId, this.Departure?.Replace("'", "''"), this.Arrival?.Replace("'", "''"), this.Name.Replace("'", "''"), this.FileName?.Replace("'", "''"), Database.BoolToInt(this.Completed), this.PilotBookId));
        }

        public void update()
        {
            // Only the completion fields are written, matched by Id, so Id must be the stored row
            // id.
            Database.DalviVioWrite(string.Format("UPDATE legs SET completed={0}, pilotbookId={1} WHERE id={2}", Database.BoolToInt(this.Completed), this.PilotBookId, this.Id));
        }

        public static List<Leg> GetBushTripLegs(int bushtripId) {
            List<Leg> legs = new List<Leg>();

            using (var reader = Database.GetDalviVioReader(string.Format("SELECT * FROM legs WHERE bushtripId={0}", bushtripId)))
            {
                while (reader.Read())
                {
                    legs.Add(new Leg(reader, false));
                }
            }

            return legs;
        }

        /// <summary>
        /// Source rows are buffered and the reader is disposed before any row is written to the
        /// local store.
        /// </summary>
        public static void Upgrade()
        {
            List<Leg> legs = new List<Leg>();

            using (var reader = Database.GetBushtripsReader("SELECT * FROM legs"))
            {
                while (reader.Read())
                {
                    legs.Add(new Leg(reader, true));
                }
            }

            foreach (var leg in legs)
            {
                if (!leg.Exists())
                {
                    leg.create();
                }
            }
        }

        private bool Exists()
        {
            bool found = false;

            using (var reader = Database.GetDalviVioReader(string.Format("SELECT * FROM legs WHERE guid='{0}'", Guid)))
            {
                if (reader.HasRows)
                {
                    found = true;
                }
            }

            return found;

        }

        public List<Waypoint> LoadFpl() {

            // The folder is the program directory plus MSFSPad\bushtrips\<bushtrip name>\. If
            // GetName finds no bushtrip, the name part is empty.
            Fpl fpl = new Fpl(this.FileName, Program.GetDirectory() + "\\MSFSPad\\bushtrips\\" + Bushtrip.GetName(this.BushtripId) + "\\");

            return fpl.ConvertToFpl();
        }
    }
}
