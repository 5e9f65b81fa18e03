/*
 * Holds map view state: centre, zoom (default 12), and lock, mode and configured flags. It also
 * offers two static resets of stored data. Reset restores settings, filters and shortcuts, then
 * rebuilds the navdata database from an empty file.
 */
using DalviVio.Core.Class.Util;
using DalviVio.Core.Model;
using DalviVio.Core.Util;
using System.IO;

namespace DalviVio.Core
{
    public class MSFSPad
    {
        public Location MapCenter { get; set; }
        public int Zoom { get; set; } = 12;
        public bool LockedPlane { get; set; } = false;
        public string MapMode { get; set; }
        public bool Configured { get; set; } = false;


        public static void Reset()
        {
            Settings.Reset();
            Filters.Reset();
            Shortcut.Reset();
            SqliteConn.GetInstance().CloseConn("NAVDATA");
            // The connection is closed and the pools cleared before the delete so no pooled handle
            // keeps the file open. A failed delete is ignored, and the reopen and Init still run.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try
            {
                File.Delete(Program.GetDirectory() + "\\navdata.sqlite");
            }
            catch
            {
            }
            SqliteConn.OpenConn("NAVDATA", "\\navdata.sqlite");
            Database.Init();
        }

        public static void ResetNavdata()
        {
            // Only clears the navdata flag in settings; the database file stays in place.
            Database.DalviVioWrite("UPDATE settings SET navdata=0");
        }
    }
}
