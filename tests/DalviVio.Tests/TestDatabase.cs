using System.IO;
using DalviVio.Core;
using DalviVio.Core.Class.Util;

namespace DalviVio.Tests
{
    /// <summary>
    /// The program's databases in the test folder (where DalviVioCore.dll is, as in the program's
    /// folder), made anew once per run, with the test scenery written into the navdata.
    /// </summary>
    public static class TestDatabase
    {
        private static readonly object gate = new object();
        private static bool ready;

        public static string Folder => Program.GetDirectory();

        public static void Init()
        {
            lock (gate)
            {
                if (ready)
                {
                    return;
                }
                foreach (string name in new[] { "skypad", "navdata", "pois" })
                {
                    File.Delete(Path.Combine(Folder, name + ".sqlite"));
                }
                Database.Init();
                Database.NavdataWrite(File.ReadAllText(Path.Combine(Folder, "Data", "scenery", "navdata.sql")));
                ready = true;
            }
        }
    }
}
