/*
 * Sets up a throwaway copy of the built program under a temp folder and starts it once so it
 * creates its databases. It then stops it, writes the first-run choices straight into the settings
 * database, starts it again and waits until its pad server answers and the test navdata is
 * imported. Tests drive the running program through Get and Send on port 18086, read or change its
 * settings through Settings, and restart it with Stop and Start. Stop and Dispose act on the
 * Process set by the last Start. WaitFor, Click and CopyFolder are static helpers that other test
 * classes share.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace DalviVio.Tests
{
    /// <summary>
    /// Runs the built program as a user does, in a folder of its own with a home folder of its
    /// own (the simulator's UserCfg.opt, community and scenery folders, a Pilot2ATC transcript),
    /// and talks to its pad server on 127.0.0.1:18086.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        /// <summary>
        /// Each instance gets its own folder from a new GUID, so fixtures never share files, and
        /// every other path here is derived from it.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "dalvivio-" + Guid.NewGuid().ToString("N"));
        public string Home => Path.Combine(Folder, "home");
        public string Packages => Path.Combine(Home, "packages");
        public string Transcript => Path.Combine(Home, "p2atc.txt");
        public string SimulatorFile => Path.Combine(Folder, "program", "simulator.json");
        public string ProgramFolder => Path.Combine(Folder, "program");
        public Process Process { get; private set; }

        /// <summary>
        /// One client serves the fixture's whole life; a request slower than 30 s fails, and Get
        /// turns that failure into null.
        /// </summary>
        private readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string language;

        public ProgramFixture() : this("")
        {
        }

        /// <summary>
        /// extraSettings: SQL run on the settings database before the program's second start;
        /// language: the LANG the program runs under, when given.
        /// </summary>
        protected ProgramFixture(string extraSettings, string language = null)
        {
            this.language = language;
            string built = AppDomain.CurrentDomain.BaseDirectory;
            // Copies every built file except the .sqlite databases, keeping only bushtrips.sqlite,
            // so the program starts as on a new machine and has to create its settings and navdata
            // databases itself.
            foreach (string file in Directory.GetFiles(built, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".sqlite") || f.EndsWith("bushtrips.sqlite")))
            {
                // The relative path keeps a leading '/', and Path.Combine would treat it as rooted
                // and return it alone, so it is trimmed first.
                string target = Path.Combine(ProgramFolder, file.Substring(built.Length).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Directory.CreateDirectory(Path.Combine(Packages, "Community"));
            Directory.CreateDirectory(Path.Combine(Packages, "scenery"));
            Directory.CreateDirectory(Path.Combine(Home, "fpl"));
            File.Copy(Path.Combine(built, "Data", "scenery", "navdata.sql"), Path.Combine(Packages, "scenery", "navdata.sql"));
            string cfgFolder = Path.Combine(Home, ".config", "Microsoft Flight Simulator");
            Directory.CreateDirectory(cfgFolder);
            // The options file points the installed-packages path at Packages, where the Community
            // and scenery folders and the copied navdata.sql are.
            File.WriteAllText(Path.Combine(cfgFolder, "UserCfg.opt"), "Version 1\nInstalledPackagesPath \"" + Packages + "\"\n");
            File.WriteAllText(Transcript, "");
            // The runtime under the program's name, as the build puts it beside DalviVio.exe.
            File.Copy("/usr/bin/mono-sgen", Path.Combine(ProgramFolder, "DalviVio"));
            // Makes the copied runtime executable, and waits for chmod to finish so that Start
            // does not race it.
            Process.Start("chmod", "+x \"" + Path.Combine(ProgramFolder, "DalviVio") + "\"").WaitForExit();

            // A new folder: the program makes its databases, then the wizard waits for the user.
            Start();
            // UserVersion reads 0 while the database file is absent or not yet readable, so this
            // polls until the program has created its schema and set user_version to 34.
            WaitFor(() => UserVersion() == 34, "databases created");
            // Killed while the wizard waits, so the settings database can be changed before the
            // second start.
            Stop();

            // The wizard's steps done by hand: folders, addon, navdata flag; the server starts with the program.
            using (SQLiteConnection conn = Settings())
            {
                // extraSettings is appended after a semicolon and runs in the same command after
                // these defaults; ExitWithMsfsFixture, for example, adds "UPDATE settings SET
                // exitwithmsfs=1". Paths go in as parameters, so a quote in a temp path needs no
                // escaping.
                exec(conn, "UPDATE settings SET fpl_folder=@fpl, community_folder=@community, navdata=1, auto_start_server=1, minimized=1; " +
                    "INSERT INTO p2atc_settings VALUES(1, @transcript, 1, 1, 0); " + extraSettings,
                    new SQLiteParameter("@fpl", Path.Combine(Home, "fpl")), new SQLiteParameter("@community", Path.Combine(Packages, "Community")),
                    new SQLiteParameter("@transcript", Transcript));
            }
            // Installs the addon shipped in the program folder into the community folder,
            // overwriting any files already there, as the wizard's addon step would.
            CopyFolder(Path.Combine(ProgramFolder, "Community"), Path.Combine(Packages, "Community"));
            // Aircraft state as JSON, parked on the ground; the teleport test reads coordinates
            // back from this file and the exit test deletes it.
            File.WriteAllText(SimulatorFile, "{\"TITLE\":\"Cessna 152\",\"PLANE LATITUDE\":47.449,\"PLANE LONGITUDE\":-122.309,\"SIM ON GROUND\":1," +
                "\"PLANE ALTITUDE\":433,\"PLANE ALT ABOVE GROUND\":0,\"SURFACE RELATIVE GROUND SPEED\":0,\"AMBIENT TEMPERATURE\":15,\"SEA LEVEL PRESSURE\":1013}");
            Start();
            // Get returns null until the server listens, so this wait also covers the program's
            // start-up time.
            WaitFor(() => Get("/api/pad") != null, "pad server");
            // A single request starts the import of navdata.sql from the scenery folder; the
            // answer is kept for tests to check.
            ImportAnswer = Get("/api/navdata/import");
            WaitFor(() => Get("/api/navdata/ready").Contains("\"ready\":\"true\""), "navdata import");
        }

        /// <summary>What /api/navdata/import answered when the fixture imported the test scenery.</summary>
        public string ImportAnswer { get; }

        public void Start()
        {
            // Runs the copied runtime with DalviVio.exe as its argument; UseShellExecute must be
            // false for EnvironmentVariables to take effect.
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(ProgramFolder, "DalviVio"), "DalviVio.exe") { WorkingDirectory = ProgramFolder, UseShellExecute = false };
            // HOME and XDG_CONFIG_HOME send the program to the fixture's .config, where
            // UserCfg.opt lies, instead of the user's own.
            info.EnvironmentVariables["HOME"] = Home;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
            // Makes the runtime match paths without regard to case and accept backslashes, for
            // Windows-style paths in the program.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (language != null)
            {
                info.EnvironmentVariables["LANG"] = language;
            }
            Process = Process.Start(info);
        }

        public void Stop()
        {
            // Kill is only called on a process that is still running; WaitForExit then blocks
            // until it is gone, so its files are released before anyone touches them.
            if (!Process.HasExited)
            {
                Process.Kill();
            }
            Process.WaitForExit();
        }

        /// <summary>
        /// The body of a GET on the pad server, or null when it does not answer.
        /// </summary>
        public string Get(string pathAndQuery)
        {
            try
            {
                // .Result wraps any failure in an AggregateException: a refused connection, a
                // non-success status or the 30 s timeout.
                return http.GetStringAsync("http://127.0.0.1:18086" + pathAndQuery).Result;
            }
            catch (AggregateException)
            {
                return null;
            }
        }

        public HttpResponseMessage Send(string pathAndQuery)
        {
            // Unlike Get, this returns the response whatever its status code, so tests can check
            // error statuses; a failed connection still throws.
            return http.GetAsync("http://127.0.0.1:18086" + pathAndQuery).Result;
        }

        public SQLiteConnection Settings()
        {
            // Opens a new connection on each call, which the caller must dispose.
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + Path.Combine(ProgramFolder, "skypad.sqlite"));
            conn.Open();
            return conn;
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 60)
        {
            // The condition is checked at least once and then every 250 ms until the deadline; an
            // exception it throws is not caught.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("Waited for " + what);
                }
                Thread.Sleep(250);
            }
        }

        private long UserVersion()
        {
            // Until the program creates the file there is no schema to read, which counts as
            // version 0.
            if (!File.Exists(Path.Combine(ProgramFolder, "skypad.sqlite")))
            {
                return 0;
            }
            try
            {
                using (SQLiteConnection conn = Settings())
                using (SQLiteCommand cmd = new SQLiteCommand("PRAGMA user_version", conn))
                {
                    return Convert.ToInt64(cmd.ExecuteScalar());
                }
            }
            catch (SQLiteException)
            {
                // A file that is still being written or is locked answers as not ready, so the
                // wait continues instead of failing.
                return 0;
            }
        }

        private static void exec(SQLiteConnection conn, string sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Clicks, on the test display, the first window named button once a window named after
        /// shows; waits at most 30 s for each.
        /// </summary>
        public static void Click(string button, string after)
        {
            // Both searches use --sync, so xdotool blocks until a visible window whose name
            // matches exactly (anchored by ^ and $) appears. The second search then moves the
            // pointer 5,5 into the button and clicks. The names are regular expressions.
            foreach (string arguments in new[] { "search --sync --onlyvisible --limit 1 --name \"^" + after + "$\"",
                "search --sync --onlyvisible --limit 1 --name \"^" + button + "$\" mousemove --window %1 5 5 click 1" })
            {
                using (Process xdotool = Process.Start("xdotool", arguments))
                {
                    // On a 30 s timeout xdotool is killed and the rest is skipped with no error
                    // raised; the caller's following WaitFor is then what fails.
                    if (!xdotool.WaitForExit(30000))
                    {
                        xdotool.Kill();
                        return;
                    }
                }
            }
        }

        public static void CopyFolder(string source, string destination)
        {
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // The same trimming as in the constructor, so Path.Combine keeps the destination
                // as its root.
                string target = Path.Combine(destination, file.Substring(source.Length).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        public void Dispose()
        {
            Stop();
            http.Dispose();
            // If deleting the folder fails with an IOException, the folder is left behind and the
            // test run carries on.
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
