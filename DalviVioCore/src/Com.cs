/*
 * Loads an airport's communication entries from the navdata com table, one Com per row matched on
 * airport_id. Frequency is turned into a three-decimal string.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace DalviVio.Core
{
    public class Com
    {
        public string Type { get; set; }
        public string Frequency { get; set; }
        public Com(SQLiteDataReader reader)
        {
            Type = Database.SafeGetString(reader, 0);
            // The integer is divided by 1,000,000, so 118700000 becomes "118.700".
            Frequency = string.Format("{0:0.000}", Convert.ToDouble(Database.SafeGetInt32(reader, 1)) / 1000000);
        }
        public static List<Com> LoadComs(int id)
        {
            List<Com> list = new List<Com>();
            using (SQLiteDataReader reader = Database.GetNavdataReader($"SELECT type, frequency " +
                                                                       $"FROM com WHERE airport_id={id}"))
            {
                while (reader.Read())
                {
                    list.Add(new Com(reader));
                }
            }
            return list;
        }
    }
}
