/*
 * Maps the settings table's row onto properties. The constructor reads it once, Save writes the
 * properties back, Initialized tells whether the row exists, and Reset rewrites it to fixed values
 * directly in the database. Booleans are stored as integers on the way in and read back as bools.
 * An instance never refreshes itself, so a Save from an object built earlier writes its values as
 * they were then, plus its own changes, over anything written in between.
 */
using System.Data.SQLite;

namespace DalviVio.Core.Model
{
    /// <summary>
    /// The one row of the settings table.
    /// </summary>
    public class Settings
    {
        public bool NavdataImported { get; set; }
        public int PdfQuality { get; set; }
        public bool HighContrast { get; set; }
        public string FplFolder { get; set; } = "";
        public bool AutoStartServer { get; set; }
        public string GpsIcon { get; set; } = "";
        public int Speed { get; set; }
        public string CommunityFolder { get; set; } = "";
        public int NotificationTime { get; set; }
        public bool NfAutostart { get; set; }
        public int Brightness { get; set; }
        public bool WeatherLayer { get; set; }
        public bool Minimized { get; set; }
        public bool ExitWithMsfs { get; set; }
        public int TimeZone { get; set; }

        /// <summary>
        /// Every new instance queries the database; when the row is missing, each property keeps
        /// its default of false, 0 or an empty string.
        /// </summary>
        public Settings()
        {
            // The column positions in this SELECT are the indexes used by the reads below, so a
            // column added or moved here must be matched there and in Save.
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT navdata, pdf_quality, high_contrast, fpl_folder, auto_start_server, gps_icon, speed, " +
                "community_folder, notification_time, nf_autostart, brightness, weather_layer, minimized, exitwithmsfs, timezone FROM settings LIMIT 1"))
            {
                if (reader.Read())
                {
                    NavdataImported = Database.SafeGetBool(reader, 0);
                    PdfQuality = Database.SafeGetInt32(reader, 1);
                    HighContrast = Database.SafeGetBool(reader, 2);
                    FplFolder = Database.SafeGetString(reader, 3);
                    AutoStartServer = Database.SafeGetBool(reader, 4);
                    GpsIcon = Database.SafeGetString(reader, 5);
                    Speed = Database.SafeGetInt32(reader, 6);
                    CommunityFolder = Database.SafeGetString(reader, 7);
                    NotificationTime = Database.SafeGetInt32(reader, 8);
                    NfAutostart = Database.SafeGetBool(reader, 9);
                    Brightness = Database.SafeGetInt32(reader, 10);
                    WeatherLayer = Database.SafeGetBool(reader, 11);
                    Minimized = Database.SafeGetBool(reader, 12);
                    ExitWithMsfs = Database.SafeGetBool(reader, 13);
                    TimeZone = Database.SafeGetInt32(reader, 14);
                }
            }
        }

        public void Save()
        {
            // The UPDATE has no WHERE clause, so it sets every row of the table; when no row
            // exists it changes nothing, so the row has to be seeded first.
            Database.DalviVioWrite("UPDATE settings SET navdata=@navdata, pdf_quality=@pdf, high_contrast=@contrast, fpl_folder=@fpl, auto_start_server=@autostart, " +
                "gps_icon=@gps, speed=@speed, community_folder=@community, notification_time=@notification, nf_autostart=@nf, brightness=@brightness, " +
                "weather_layer=@weather, minimized=@minimized, exitwithmsfs=@exit, timezone=@tz",
                new SQLiteParameter("@navdata", Database.BoolToInt(NavdataImported)), new SQLiteParameter("@pdf", PdfQuality),
                new SQLiteParameter("@contrast", Database.BoolToInt(HighContrast)), new SQLiteParameter("@fpl", FplFolder),
                new SQLiteParameter("@autostart", Database.BoolToInt(AutoStartServer)), new SQLiteParameter("@gps", GpsIcon),
                new SQLiteParameter("@speed", Speed), new SQLiteParameter("@community", CommunityFolder),
                new SQLiteParameter("@notification", NotificationTime), new SQLiteParameter("@nf", Database.BoolToInt(NfAutostart)),
                new SQLiteParameter("@brightness", Brightness), new SQLiteParameter("@weather", Database.BoolToInt(WeatherLayer)),
                new SQLiteParameter("@minimized", Database.BoolToInt(Minimized)), new SQLiteParameter("@exit", Database.BoolToInt(ExitWithMsfs)),
                new SQLiteParameter("@tz", TimeZone));
        }

        /// <summary>
        /// Whether the settings row exists yet; the upgrade steps seed it when it does not.
        /// </summary>
        public static bool Initialized()
        {
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT COUNT(*) FROM settings"))
            {
                // COUNT(*) always returns one row, so the result of Read can be ignored; a count
                // above 0 means the row is there.
                reader.Read();
                return Database.SafeGetInt32(reader, 0) > 0;
            }
        }

        /// <summary>
        /// Back to the values that Database.Init seeds.
        /// </summary>
        public static void Reset()
        {
            // This writes straight to the database and leaves instances already built unchanged.
            // It also sets columns that this class neither reads nor saves, such as network_port,
            // close_action, font_size and icon_size. PdfQuality and Speed come back as 200,
            // NotificationTime as 5 and GpsIcon as red.
            Database.DalviVioWrite("UPDATE settings SET network_port=18085, navdata=0, pdf_quality=200, high_contrast=0, fpl_folder='', auto_start_server=0, " +
                "close_action=0, gps_icon='red', speed=200, community_folder='', notification_time=5, font_size=1, icon_size=1, nf_autostart=0, " +
                "brightness=0, weather_layer=0, minimized=0, exitwithmsfs=0, timezone=0");
        }
    }
}
