using System;
using System.IO;
using System.Linq;
using System.Threading;
using DalviVio.Core;
using DalviVio.Core.Class.Model;
using DalviVio.Core.Class.Util;
using DalviVio.Core.Enum;
using DalviVio.Core.Model;
using Xunit;

namespace DalviVio.Tests
{
    /// <summary>
    /// The stored settings, fast-swap list, visuals, logs, pilot book and the flight logic, on the
    /// program's own databases.
    /// </summary>
    public class StoredModelTests
    {
        public StoredModelTests()
        {
            TestDatabase.Init();
        }

        [Fact]
        public void SettingsSaveLoadAndReset()
        {
            Assert.True(Settings.Initialized());
            Settings settings = new Settings();
            settings.FplFolder = "/tmp/fpl's";
            settings.TimeZone = -5;
            settings.ExitWithMsfs = true;
            settings.Save();
            Settings loaded = new Settings();
            Assert.Equal("/tmp/fpl's", loaded.FplFolder);
            Assert.Equal(-5, loaded.TimeZone);
            Assert.True(loaded.ExitWithMsfs);
            Assert.Equal(200, loaded.PdfQuality);
            Settings.Reset();
            loaded = new Settings();
            Assert.Equal("", loaded.FplFolder);
            Assert.False(loaded.ExitWithMsfs);
        }

        [Fact]
        public void ApplicationsSaveUpdatesTheirRow()
        {
            int count = Application.GetApplications().Count;
            new Application { Name = "Weather", Fastswap = false, Order = -1 }.Save();
            Assert.Equal(count, Application.GetApplications().Count);
            Application weather = Application.GetApplications().Single(a => a.Name == "Weather");
            Assert.False(weather.Fastswap);
            Assert.Equal(-1, weather.Order);
        }

        [Fact]
        public void VisualSettingsAndP2AtcSettingsKeepOneRowEach()
        {
            VisualSetting vr = new VisualSetting(EClient.Vr) { MapRatio = 2 };
            vr.Save();
            Assert.Equal(2, new VisualSetting(EClient.Vr).MapRatio);
            Assert.Equal(1, new VisualSetting(EClient.Instrument).MapRatio);

            P2AtcSetting p2atc = new P2AtcSetting();
            Assert.True(p2atc.Atc);
            p2atc.FilePath = "/tmp/transcript.txt";
            p2atc.Save();
            p2atc.Suggested = false;
            p2atc.Save();
            P2AtcSetting loaded = new P2AtcSetting();
            Assert.Equal("/tmp/transcript.txt", loaded.FilePath);
            Assert.False(loaded.Suggested);
        }

        [Fact]
        public void LogsAreReturnedAfterTheTimestampAsked()
        {
            Log.ClearLogs();
            Log.AddLog(new Log("first", ELogType.ALERT));
            Thread.Sleep(5);
            long since = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Thread.Sleep(5);
            Log.AddLog(new Log("second", ELogType.DalviVio));
            Assert.Equal(new[] { "second" }, Log.GetLogs(since, EClient.Browser).Select(l => l.Message));
            Assert.Equal(2, Log.GetAllLogs().Count);
            Log.ClearLogs();
            Assert.Empty(Log.GetAllLogs());
        }

        [Fact]
        public void PilotLogsKeepTheirTrackAndAddUpInTheStats()
        {
            int flights = PilotLog.GetTotalFlightNumber();
            PilotLog log = new PilotLog("Cessna 152", "KSEA") { Arrival = "KPDX", Takeoff = new DateTime(2024, 5, 1, 10, 0, 0), Landing = new DateTime(2024, 5, 1, 11, 30, 0) };
            Assert.Equal("Seattle-Tacoma Intl", log.DepartureName);
            log.AddWaypoint(new Location(47.449, -122.309), 433);
            log.AddWaypoint(new Location(46.5, -122.4), 5500);
            log.AddWaypoint(new Location(45.589, -122.597), 31);
            log.Save();
            Assert.True(log.Id > 0);
            PilotLog loaded = PilotLog.GetPilotLog(log.Id);
            Assert.Equal(3, loaded.Track.Count);
            Assert.Equal(5500, loaded.Track[1].Altitude);
            Assert.Equal(Geolocation.GetDistanceInNM(47.449, -122.309, 46.5, -122.4) + Geolocation.GetDistanceInNM(46.5, -122.4, 45.589, -122.597), loaded.Distance, 6);
            Assert.Equal(45.589, PilotLog.GetLastLocation().Latitude);
            Assert.Equal(flights + 1, PilotLog.GetTotalFlightNumber());
            Assert.Empty(PilotLog.GetAllPilotLogs().Single(l => l.Id == log.Id).Track);
            Assert.EndsWith(":30", PilotLog.GetTotalFlightTime());
            PilotLog.DeleteFlightLog(log.Id);
            Assert.Null(PilotLog.GetPilotLog(log.Id));
        }

        [Fact]
        public void AShortFlightCompletesItsLegWithoutAPilotBookEntry()
        {
            int flights = PilotLog.GetTotalFlightNumber();
            new Leg(0) { Guid = Guid.NewGuid(), BushtripId = 1, Departure = "KSEA", Arrival = "KBFI", Name = "Leg 1", FileName = "leg1-" + Guid.NewGuid() + ".pln" }.create();
            Leg leg = Leg.GetBushTripLegs(1).Last();
            Aircraft aircraft = new Aircraft { Location = new Location(47.449, -122.309), OnGround = false, AltitudeAbvGround = 500 };
            FlightController controller = new FlightController();
            Weather weather = new Weather();
            controller.Evaluate(aircraft, leg, weather);
            Assert.Equal(EStatus.Flight, aircraft.Status);
            Assert.Equal("KSEA", aircraft.AirportIcao);
            aircraft.Location = new Location(47.53, -122.302);
            aircraft.OnGround = true;
            controller.Evaluate(aircraft, leg, weather);
            Assert.Equal(EStatus.Ground, aircraft.Status);
            Assert.True(new Leg(leg.Id).Completed);
            Assert.Equal(flights, PilotLog.GetTotalFlightNumber());
        }

        [Fact]
        public void NoFlightStartsAwayFromAnAirport()
        {
            Aircraft aircraft = new Aircraft { Location = new Location(10, 10), OnGround = false, AltitudeAbvGround = 500 };
            new FlightController().Evaluate(aircraft, null, new Weather());
            Assert.Equal(EStatus.Ready, aircraft.Status);
        }
    }
}
