/*
 * Loads and stores the options for watching the Pilot2ATC transcript. The constructor reads the
 * first row of p2atc_settings, and Save replaces that table's contents with the current values.
 * P2AtcReader.Read takes the file path and the three kind switches from here.
 */
using System.Data.SQLite;

namespace DalviVio.Core.Model
{
    /// <summary>
    /// The Pilot2ATC transcript monitor's options, the row of p2atc_settings.
    /// </summary>
    public class P2AtcSetting
    {
        public bool Enabled { get; set; }
        /// <summary>
        /// With no row saved yet, the path stays empty and all three kinds stay switched on, while
        /// Enabled stays false.
        /// </summary>
        public string FilePath { get; set; } = "";
        public bool Atc { get; set; } = true;
        public bool Pilot { get; set; } = true;
        public bool Suggested { get; set; } = true;

        public P2AtcSetting()
        {
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT enabled, path, atc, pilot, suggested FROM p2atc_settings LIMIT 1"))
            {
                if (reader.Read())
                {
                    Enabled = Database.SafeGetBool(reader, 0);
                    FilePath = Database.SafeGetString(reader, 1);
                    Atc = Database.SafeGetBool(reader, 2);
                    Pilot = Database.SafeGetBool(reader, 3);
                    Suggested = Database.SafeGetBool(reader, 4);
                }
            }
        }

        /// <summary>
        /// Writes the row, adding it the first time.
        /// </summary>
        public void Save()
        {
            // Deleting before inserting, in one command, leaves the table with exactly this one
            // row whether or not a row existed before; booleans are stored as integers through
            // BoolToInt.
            Database.DalviVioWrite("DELETE FROM p2atc_settings; INSERT INTO p2atc_settings VALUES(@enabled, @path, @atc, @pilot, @suggested)",
                new SQLiteParameter("@enabled", Database.BoolToInt(Enabled)), new SQLiteParameter("@path", FilePath),
                new SQLiteParameter("@atc", Database.BoolToInt(Atc)), new SQLiteParameter("@pilot", Database.BoolToInt(Pilot)),
                new SQLiteParameter("@suggested", Database.BoolToInt(Suggested)));
        }
    }
}
