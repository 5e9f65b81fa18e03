using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DalviVio.Tests
{
    public class ExitWithMsfsFixture : ProgramFixture
    {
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
            ProgramFixture.WaitFor(() => JToken.Parse(program.Get("/api/logs/get/all")).Any(l => (string)l["Message"] == "Connected to Simconnect"), "connection");
            File.Delete(program.SimulatorFile);
            Assert.True(program.Process.WaitForExit(30000));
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
                Assert.Equal("200||0", cmd.ExecuteScalar());
            }
            Assert.False((bool)JToken.Parse(program.Get("/api/filter/load"))["Vor"]);
            Assert.Equal(86, (int)JToken.Parse(program.Get("/api/setting/shortcut/get"))["showhide"]["Keycode"]);
            Assert.Equal("[]", program.Get("/api/airport/near?lat=47.45&lng=-122.3&range=200"));
        }
    }
}
