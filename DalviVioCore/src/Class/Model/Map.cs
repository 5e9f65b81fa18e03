/*
 * Holds the map background choice and the on/off state of each map layer filter, stored in the map
 * table. GetMapBackground reads the first row. When the table is empty it returns background "a"
 * with every filter on and writes nothing. SetMapBackground and SaveMapFilters update rows without
 * a key, so they change every existing row and change nothing while the table is empty.
 */
using DalviVio.Core.Class.Util;
using System.Data.SQLite;

namespace DalviVio.Core.Class.Model
{
    public class Map
    {
        public bool Aerial { get; set; }
        public bool AerialWithLabel { get; set; }
        
        public bool Road { get; set; }

        public bool Grayscale { get; set; }

        public bool CanvasLight { get; set; }

        public bool CanvasDark { get; set; }

        public bool OpenStreetMap { get; set; }

        public bool Relief { get; set; }
        public string Background { get; set; }

        /// <summary>
        /// Column positions are 0 background, 1 aerial, 2 aerial with labels, 3 road, 4 canvas
        /// dark, 5 canvas light, 6 grayscale, 7 osm and 8 relief. Dark comes before light, which is
        /// also the order SaveMapFilters writes them.
        /// </summary>
        public static Map GetMapBackground()
        {
            Map map = new Map();
            using (var reader = Database.GetDalviVioReader("SELECT * FROM map"))
            {
                if (reader.HasRows)
                {
                    reader.Read();
                    map.Background = Database.SafeGetString(reader, 0);
                    map.Aerial = Database.SafeGetBool(reader, 1);
                    map.AerialWithLabel = Database.SafeGetBool(reader, 2);
                    map.Road = Database.SafeGetBool(reader, 3);
                    map.CanvasDark = Database.SafeGetBool(reader, 4);
                    map.CanvasLight = Database.SafeGetBool(reader, 5);
                    map.Grayscale = Database.SafeGetBool(reader, 6);
                    map.OpenStreetMap = Database.SafeGetBool(reader, 7);
                    map.Relief = Database.SafeGetBool(reader, 8);
                }
                else
                {
                    map.Background = "a";
                    map.Aerial = true;
                    map.AerialWithLabel = true;
                    map.Road = true;
                    map.CanvasDark = true;
                    map.CanvasLight = true;
                    map.Grayscale = true;
                    map.OpenStreetMap = true;
                    map.Relief = true;
                }
            }

            return map;
        }

        public static void SetMapBackground(string background)
        {
           
            // background must not be null, since Replace is called on it. Quotes are doubled to
            // keep the literal intact.
            Database.DalviVioWrite("UPDATE map SET background='" + background.Replace("'", "''") + "'");
        }

        public void SaveMapFilters()
        {
            // WHERE 1 is always true in SQLite, so every row in map gets the same filter values.
            Database.DalviVioWrite(string.Format("UPDATE map SET aerial={0}, aerialLabel={1}, road={2}, canvasDark={3}, canvasLight={4}, grayScale={5}, osm={6}, relief={7} WHERE 1", Database.BoolToInt(Aerial), Database.BoolToInt(AerialWithLabel), Database.BoolToInt(Road), Database.BoolToInt(CanvasDark), Database.BoolToInt(CanvasLight), Database.BoolToInt(Grayscale), Database.BoolToInt(OpenStreetMap), Database.BoolToInt(Relief)));
        }
    }
}
