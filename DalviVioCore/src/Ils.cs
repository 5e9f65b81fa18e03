/*
 * Loads ILS records for an airport ident from the navdata ils table, one Ils per row matched on
 * loc_airport_ident. Each frequency is divided by 1000 into a three-decimal string. Each stored
 * localizer heading is passed with the row's magnetic variation to Geolocation.GetTrueHeading.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace DalviVio.Core
{
    public class Ils
    {
        public int Id { get; set; }
        public string Ident { get; set; }
        public string Name { get; set; }
        public string Frequency { get; set; }
        public int DMERange { get; set; }
        public double MagVar { get; set; }
        public bool BackCourse { get; set; }
        public double GSPitch { get; set; }
        public string RunwayName { get; set; }
        public double Heading { get; set; }
        public Ils(SQLiteDataReader reader)
        {
            Id = Database.SafeGetInt32(reader, 0);
            Ident = Database.SafeGetString(reader, 1);
            Name = Database.SafeGetString(reader, 2);
            // For example, 110300 becomes "110.300".
            Frequency = string.Format("{0:0.000}", Convert.ToDouble(Database.SafeGetInt32(reader, 3)) / 1000);
            DMERange = Database.SafeGetInt32(reader, 4);
            MagVar = Database.SafeGetDouble(reader, 5);
            BackCourse = Database.SafeGetInt32(reader, 6) > 0;
            GSPitch = Database.SafeGetDouble(reader, 7);
            RunwayName = Database.SafeGetString(reader, 8);
            // Depends on MagVar being read on the line above.
            Heading = Geolocation.GetTrueHeading(Database.SafeGetDouble(reader, 9), MagVar);
        }
        public static List<Ils> LoadIls(string ident)
        {
            List<Ils> list = new List<Ils>();
            // Single quotes in ident are doubled so it stays inside the SQL literal.
            using (SQLiteDataReader reader = Database.GetNavdataReader("SELECT ils_id, ident, name, frequency, range, mag_var, has_backcourse, gs_pitch, loc_runway_name, loc_heading " +
                                                                              "FROM ils WHERE loc_airport_ident = '" + ident?.Replace("'", "''") + "'"))
            {
                while (reader.Read())
                {
                    list.Add(new Ils(reader));
                }
            }
            return list;
        }
    }
}
