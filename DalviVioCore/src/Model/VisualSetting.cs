/*
 * Holds the size settings of one pad client, stored in visuals_settings as a row whose source
 * column is the client's enum value (Panel 0, Browser 1, Instrument 2, Vr 3). One constructor
 * loads that row and the other adds it. Save writes the properties back to the row with the same
 * source.
 */
using System.Data.SQLite;
using DalviVio.Core.Enum;

namespace DalviVio.Core.Model
{
    /// <summary>
    /// One pad client's sizes, a row of visuals_settings keyed by the client.
    /// </summary>
    public class VisualSetting
    {
        /// <summary>
        /// Fixed at construction, this selects the row that Save updates, so an instance always
        /// writes back to the client it was built for.
        /// </summary>
        private readonly EClient client;

        public int FontSize { get; set; }
        public int IconSizeWidth { get; set; }
        public int GpsIconWidth { get; set; }
        public int AirportMarkerSize { get; set; }
        public int WaypointSizeWidth { get; set; }
        public int MapRatio { get; set; }
        public int PolylineWidth { get; set; }

        public VisualSetting(EClient client)
        {
            this.client = client;
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT font_size, icon_size_width, gps_icon_size_width, airport_marker_size, " +
                "waypoint_size_width, map_ratio, polyline_width FROM visuals_settings WHERE source=@source", new SQLiteParameter("@source", (int)client)))
            {
                // When the client has no row, every size stays 0.
                if (reader.Read())
                {
                    FontSize = Database.SafeGetInt32(reader, 0);
                    IconSizeWidth = Database.SafeGetInt32(reader, 1);
                    GpsIconWidth = Database.SafeGetInt32(reader, 2);
                    AirportMarkerSize = Database.SafeGetInt32(reader, 3);
                    WaypointSizeWidth = Database.SafeGetInt32(reader, 4);
                    MapRatio = Database.SafeGetInt32(reader, 5);
                    PolylineWidth = Database.SafeGetInt32(reader, 6);
                }
            }
        }

        /// <summary>
        /// Adds the client's row with the table's defaults (upgrade step 31).
        /// </summary>
        public VisualSetting(EClient client, Settings settings)
        {
            // Only source is given, so the other columns take the table's defaults. This
            // instance's properties stay 0 and are not read back, so calling Save on it right away
            // would write zeros over those defaults.
            Database.DalviVioWrite("INSERT INTO visuals_settings (source) VALUES(@source)", new SQLiteParameter("@source", (int)client));
            this.client = client;
        }

        public void Save()
        {
            // When no row has this source, the UPDATE matches nothing and changes no data.
            Database.DalviVioWrite("UPDATE visuals_settings SET font_size=@font, icon_size_width=@icon, gps_icon_size_width=@gps, airport_marker_size=@airport, " +
                "waypoint_size_width=@waypoint, map_ratio=@ratio, polyline_width=@polyline WHERE source=@source",
                new SQLiteParameter("@font", FontSize), new SQLiteParameter("@icon", IconSizeWidth), new SQLiteParameter("@gps", GpsIconWidth),
                new SQLiteParameter("@airport", AirportMarkerSize), new SQLiteParameter("@waypoint", WaypointSizeWidth),
                new SQLiteParameter("@ratio", MapRatio), new SQLiteParameter("@polyline", PolylineWidth), new SQLiteParameter("@source", (int)client));
        }
    }
}
