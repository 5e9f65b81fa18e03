/*
 * Runs end-to-end checks against the started program, plus one in-process check of the pad server.
 * The fixture subclasses change only the extra SQL or the LANG passed to ProgramFixture. xUnit
 * builds each class fixture once and shares it across that class's tests, so the two PadResetTests
 * work on the same program and database.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using DalviVio.Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DalviVio.Tests
{
    public class ExitWithMsfsFixture : ProgramFixture
    {
        /// <summary>
        /// This SQL runs after the wizard's settings and turns on the exit-with-simulator option
        /// before the second start.
        /// </summary>
        public ExitWithMsfsFixture() : base("UPDATE settings SET exitwithmsfs=1")
        {
        }
    }

    /// <summary>
    /// With "exit with MSFS" on, the program ends when the simulator quits.
    /// </summary>
    public class ExitWithMsfsTests : IClassFixture<ExitWithMsfsFixture>
    {
        private readonly ExitWithMsfsFixture program;

        public ExitWithMsfsTests(ExitWithMsfsFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void TheProgramEndsWhenTheSimulatorQuits()
        {
            // Waits until the logs report the connection, so the program sees the deletion below
            // as the simulator going away, not as one that never started.
            ProgramFixture.WaitFor(() => JToken.Parse(program.Get("/api/logs/get/all")).Any(l => (string)l["Message"] == "Connected to Simconnect"), "connection");
            File.Delete(program.SimulatorFile);
            // WaitForExit returns false if the program is still running after 30 s.
            Assert.True(program.Process.WaitForExit(30000));
        }
    }

    /// <summary>
    /// The pad server, stopped and started again at once as the window's button does.
    /// </summary>
    public class PadServerRestartTests
    {
        [Fact]
        public void TheServerStopsAndStartsAgainAtOnce()
        {
            // Runs on 18087, away from the fixture's 18086, with no program started.
            HTTPServer server = new HTTPServer(null);
            using (HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                server.Start(18087);
                for (int i = 0; i < 10; i++)
                {
                    // ContinueWith turns a refused or failed request into false instead of an
                    // exception, so WaitFor keeps polling until a 200 arrives or 10 s pass. Each
                    // of the ten rounds restarts the server right after it has answered.
                    ProgramFixture.WaitFor(() => http.GetAsync("http://127.0.0.1:18087/").ContinueWith(t => t.Status == TaskStatus.RanToCompletion && t.Result.StatusCode == HttpStatusCode.OK).Result, "the server", 10);
                    server.Stop();
                    server.Start(18087);
                }
            }
            server.Stop();
            // The port is free once stopped.
            TcpListener port = new TcpListener(IPAddress.Loopback, 18087);
            port.Start();
            port.Stop();
        }
    }

    public class CommaDecimalFixture : ProgramFixture
    {
        /// <summary>
        /// The de_DE culture writes decimals with a comma, so any number parsed or printed through
        /// the culture would lose its point.
        /// </summary>
        public CommaDecimalFixture() : base("", "de_DE.UTF-8")
        {
        }
    }

    /// <summary>
    /// On a machine whose numbers take a decimal comma, the pad's numbers keep their point.
    /// </summary>
    public class CommaDecimalTests : IClassFixture<CommaDecimalFixture>
    {
        private readonly CommaDecimalFixture program;

        public CommaDecimalTests(CommaDecimalFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void TeleportTakesTheDecimalPoint()
        {
            // The answer must be "[]", and the file must hold 47.53 and -122.30, which reads back
            // as the double -122.3.
            Assert.Equal("[]", program.Get("/api/aircraft/teleport?latitude=47.53&longitude=-122.30&altitude=1000"));
            JObject sim = JObject.Parse(File.ReadAllText(program.SimulatorFile));
            Assert.Equal(47.53, (double)sim["PLANE LATITUDE"]);
            Assert.Equal(-122.3, (double)sim["PLANE LONGITUDE"]);
        }
    }

    /// <summary>
    /// /api/pad/reset puts the settings, filters and shortcuts back to their defaults and empties
    /// the navdata.
    /// </summary>
    public class PadResetTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture program;

        public PadResetTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void ResetRestoresTheDefaultsAndEmptiesTheNavdata()
        {
            program.Get("/api/setting/speed/set?speed=150");
            program.Get("/api/filter/save?vor=true");
            program.Get("/api/setting/shortcut/set?shmodifier=lctrl&shkeycode=70");
            Assert.Equal("reset", (string)JToken.Parse(program.Get("/api/pad/reset"))["status"]);
            using (var conn = program.Settings())
            using (var cmd = new System.Data.SQLite.SQLiteCommand("SELECT speed || '|' || fpl_folder || '|' || navdata FROM settings", conn))
            {
                // In SQLite, || yields NULL if any part is NULL, so "200||0" shows speed 200, an
                // empty string (not NULL) for fpl_folder, and navdata 0.
                Assert.Equal("200||0", cmd.ExecuteScalar());
            }
            Assert.False((bool)JToken.Parse(program.Get("/api/filter/load"))["Vor"]);
            Assert.Equal(86, (int)JToken.Parse(program.Get("/api/setting/shortcut/get"))["showhide"]["Keycode"]);
            // An empty list around the fixture's own position shows that the navdata was emptied.
            Assert.Equal("[]", program.Get("/api/airport/near?lat=47.45&lng=-122.3&range=200"));
        }

        [Fact]
        public void AFailedImportLeavesTheNavdataToImport()
        {
            string broken = Path.Combine(program.Packages, "scenery", "broken.sql");
            // Text that is not valid SQL, placed in the scenery folder so the import fails.
            File.WriteAllText(broken, "not sql;");
            try
            {
                Assert.Equal("{\"running\":\"true\"}", program.Get("/api/navdata/import"));
                // For about five seconds, ready must keep answering false after the failed import.
                for (int i = 0; i < 10; i++)
                {
                    System.Threading.Thread.Sleep(500);
                    Assert.Contains("\"ready\":\"false\"", program.Get("/api/navdata/ready"));
                }
            }
            finally
            {
                // Removed even when an assertion fails, so later imports on the shared fixture do
                // not read it.
                File.Delete(broken);
            }
        }
    }
}
