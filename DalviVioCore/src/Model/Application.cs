using System.Collections.Generic;
using System.Data.SQLite;

namespace DalviVio.Core.Model
{
    /// <summary>
    /// A pad application in the fast-swap list: whether it is in the list and its position.
    /// </summary>
    public class Application
    {
        public string Name { get; set; }
        public bool Fastswap { get; set; }
        public int Order { get; set; }

        /// <summary>
        /// Used when the pad's list is read back from JSON.
        /// </summary>
        public Application() { }

        /// <summary>
        /// Adds the application's row.
        /// </summary>
        public Application(string name, bool fastswap, int order)
        {
            Name = name;
            Fastswap = fastswap;
            Order = order;
            Database.DalviVioWrite("INSERT INTO applications VALUES(@name, @fastswap, @order)", parameters());
        }

        public static List<Application> GetApplications()
        {
            List<Application> list = new List<Application>();
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT name, fastswap, \"order\" FROM applications ORDER BY \"order\""))
            {
                while (reader.Read())
                {
                    list.Add(new Application { Name = Database.SafeGetString(reader, 0), Fastswap = Database.SafeGetBool(reader, 1), Order = Database.SafeGetInt32(reader, 2) });
                }
            }
            return list;
        }

        public void Save()
        {
            Database.DalviVioWrite("UPDATE applications SET fastswap=@fastswap, \"order\"=@order WHERE name=@name", parameters());
        }

        private SQLiteParameter[] parameters()
        {
            return new[] { new SQLiteParameter("@name", Name), new SQLiteParameter("@fastswap", Database.BoolToInt(Fastswap)), new SQLiteParameter("@order", Order) };
        }
    }
}
