using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DalviVio.Tests
{
    /// <summary>
    /// The pad server's routes, called over HTTP on the running program.
    /// </summary>
    public class PadServerTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture program;

        public PadServerTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void SettingSetThenGetShowsTheStoredValue()
        {
            program.Get("/api/setting/speed/set?speed=150");
            program.Get("/api/setting/time/set?tz=20");
            JObject settings = JObject.Parse(program.Get("/api/setting/get"));
            Assert.Equal(150, (int)settings["Speed"]);
            Assert.Equal(0, (int)settings["TimeZone"]);
        }
    }
}
