/*
 * Maps rows of a bushtrips table to objects and copies them between two SQLite stores reached
 * through Database. Upgrade reads every row from the store opened by GetBushtripsReader and
 * inserts into the store written by DalviVioWrite each bushtrip whose Guid is not already there.
 * The Guid is the match key across the two stores, while Id is assigned by the target on insert.
 * GetBushtrips lists only bushtrips that have legs, and GetName turns an id back into a name.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using static DalviVio.Core.Util.Msfs;

namespace DalviVio.Core.Class.Model
{
    public class Bushtrip
    {

        public int Id { get; set; }
        public string Name { get; set; }

        public string BaseFolder { get ; set; }

        public System.Guid Guid { get; set; }

        /// <summary>
        /// Columns are read by position (0 id, 1 name, 2 base folder, 3 guid), so the query's
        /// column order must match. Spaces in BaseFolder become %20 and backslashes become slashes,
        /// e.g. "My Trips\A" gives "My%20Trips/A". Guid.Parse throws if column 3 is not a valid
        /// GUID.
        /// </summary>
        public Bushtrip(SQLiteDataReader reader) {
            Id = Database.SafeGetInt32(reader, 0);
            Name = Database.SafeGetString(reader, 1);
            BaseFolder = Database.SafeGetString(reader, 2).Replace(" ", "%20").Replace("\\","/");
            Guid = System.Guid.Parse(Database.SafeGetString(reader, 3));

        }

        public void create() {

            // Single quotes are doubled so names like O'Hare stay inside the SQL literal; NULL in
            // the first column lets SQLite assign the id.
            Database.DalviVioWrite(string.Format("INSERT INTO bushtrips VALUES(NULL, '{0}', '{1}', '{2}')", Name?.Replace("'", "''"), BaseFolder?.Replace("'", "''"), Guid));
        }

        public static List<Bushtrip> GetBushtrips() {
            List<Bushtrip> bushtrips = new List<Bushtrip>();

            // The EXISTS subquery drops bushtrips that have no row in legs.
            using (var reader = Database.GetDalviVioReader("SELECT * FROM bushtrips a WHERE exists (select * from legs b where b.bushtripId = a.Id)"))
            {
                while (reader.Read())
                {
                    bushtrips.Add(new Bushtrip(reader));
                }
            }

            return bushtrips;
        }

        public static void Upgrade()
        {
            List<Bushtrip> bushtrips = new List<Bushtrip>();

            using (var reader = Database.GetBushtripsReader("SELECT * FROM bushtrips"))
            {
                while (reader.Read())
                {
                    bushtrips.Add(new Bushtrip(reader));
                }
            }

            // Each row is checked by Guid before insert, so a second Upgrade run adds nothing
            // already copied.
            foreach(var bushtrip in bushtrips) {
                if (!bushtrip.Exists()) { 
                    bushtrip.create();
                }
            }
        }

        private bool Exists()
        {
            bool found = false;

            using (var reader = Database.GetDalviVioReader(string.Format("SELECT * FROM bushtrips WHERE guid='{0}'", Guid)))
            {
                if (reader.HasRows)
                {
                    found = true;
                }
            }

            return found;
        }

        internal static string GetName(int bushtripId)
        {
            string name = "";

            // Returns "" when no bushtrip has this id.
            using (var reader = Database.GetDalviVioReader(string.Format("SELECT name FROM bushtrips WHERE id='{0}'", bushtripId)))
            {
                if (reader.HasRows)
                {
                    reader.Read();

                    name = Database.SafeGetString(reader, 0);
                }
            }

            return name;
        }
    }
}
