/*
 * Checks the stored models and the flight logic in-process, against the databases TestDatabase
 * builds in the test folder. xUnit makes a new instance for each test, so every test calls
 * TestDatabase.Init, but the databases are rebuilt only the first time in a run. The tests
 * therefore share one database, and counts are compared before and after a step rather than to
 * fixed values.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalviVio.Core;
using DalviVio.Core.Class.Model;
using DalviVio.Core.Class.Util;
using DalviVio.Core.Enum;
using DalviVio.Core.Model;
using Xunit;

namespace DalviVio.Tests
{
    /// <summary>
    /// The stored settings, P2ATC settings, logs, pilot book and the flight logic, on the program's
    /// own databases.
    /// </summary>
    public class StoredModelTests
    {
        public StoredModelTests()
        {
            TestDatabase.Init();
        }

        [Fact]
        public void SettingsSaveAndLoad()
        {
            Assert.True(Settings.Initialized());
            Settings settings = new Settings();
            // The apostrophe checks that the value survives quoting when it is saved and loaded.
            settings.FplFolder = "/tmp/fpl's";
            settings.TimeZone = -5;
            settings.ExitWithMsfs = true;
            settings.Save();
            Settings loaded = new Settings();
            Assert.Equal("/tmp/fpl's", loaded.FplFolder);
            Assert.Equal(-5, loaded.TimeZone);
            Assert.True(loaded.ExitWithMsfs);
            // PdfQuality is not set here, so it must come back as the stored default of 200.
            Assert.Equal(200, loaded.PdfQuality);
        }

        [Fact]
        public void P2AtcSettingsKeepOneRow()
        {
            P2AtcSetting p2atc = new P2AtcSetting();
            Assert.True(p2atc.Atc);
            p2atc.FilePath = "/tmp/transcript.txt";
            p2atc.Save();
            // Saved twice; loading must return the second save's values, from one updated row.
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
            // Sleeping on both sides of since stamps "first" strictly before it and "second"
            // strictly after, with millisecond timestamps.
            Thread.Sleep(5);
            long since = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Thread.Sleep(5);
            Log.AddLog(new Log("second", ELogType.DalviVio));
            // Only the log newer than since comes back for the browser client.
            Assert.Equal(new[] { "second" }, Log.GetLogs(since, EClient.Browser).Select(l => l.Message));
            Assert.Equal(2, Log.GetAllLogs().Count);
            Log.ClearLogs();
            Assert.Empty(Log.GetAllLogs());
        }

        [Fact]
        public void PilotLogsKeepTheirTrackAndAddUpInTheStats()
        {
            PilotLog log = new PilotLog("Cessna 152", "KSEA") { Arrival = "KPDX", Takeoff = new DateTime(2024, 5, 1, 10, 0, 0), Landing = new DateTime(2024, 5, 1, 11, 30, 0) };
            log.AddWaypoint(new Location(47.449, -122.309), 433);
            log.AddWaypoint(new Location(46.5, -122.4), 5500);
            log.AddWaypoint(new Location(45.589, -122.597), 31);
            log.Save();
            PilotLog loaded = PilotLog.GetPilotLog(log.Id);
            // Distance must equal the sum of the two legs between the three waypoints, compared to
            // 6 decimal places.
            Assert.Equal(Geolocation.GetDistanceInNM(47.449, -122.309, 46.5, -122.4) + Geolocation.GetDistanceInNM(46.5, -122.4, 45.589, -122.597), loaded.Distance, 6);
            Assert.Equal(45.589, PilotLog.GetLastLocation().Latitude);
            // Only the minutes are checked: the 90 minutes between Takeoff and Landing leave ":30"
            // at the end.
            Assert.EndsWith(":30", PilotLog.GetTotalFlightTime());
        }

        /// <summary>
        /// A hop from KSEA to KBFI; the takeoff is put back by the seconds given before landing.
        /// </summary>
        private static void hop(Leg leg, int seconds)
        {
            // Airborne 500 above the ground at the departure coordinates, so the first Evaluate
            // starts a flight from the airport there.
            Aircraft aircraft = new Aircraft { Location = new Location(47.449, -122.309), OnGround = false, AltitudeAbvGround = 500 };
            FlightController controller = new FlightController();
            Weather weather = new Weather();
            controller.Evaluate(aircraft, leg, weather);
            Assert.Equal(EStatus.Flight, aircraft.Status);
            Assert.Equal("KSEA", aircraft.AirportIcao);
            // Reads the controller's private log field by reflection, so its Takeoff can be moved
            // back to make the flight the given number of seconds long without waiting.
            PilotLog log = (PilotLog)typeof(FlightController).GetField("log", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
            log.Takeoff = log.Takeoff.AddSeconds(-seconds);
            // Placed on the ground at the arrival coordinates, so the second Evaluate ends the
            // flight.
            aircraft.Location = new Location(47.53, -122.302);
            aircraft.OnGround = true;
            controller.Evaluate(aircraft, leg, weather);
            Assert.Equal(EStatus.Ground, aircraft.Status);
        }

        [Fact]
        public void OnlyAFlightThatEntersThePilotBookCompletesItsLeg()
        {
            int flights = PilotLog.GetTotalFlightNumber();
            // Adds a leg to bushtrip 1 with a new GUID and file name, so repeated runs never
            // clash; Last then picks the leg just added.
            new Leg(0) { Guid = Guid.NewGuid(), BushtripId = 1, Departure = "KSEA", Arrival = "KBFI", Name = "Leg 1", FileName = "leg1-" + Guid.NewGuid() + ".pln" }.create();
            Leg leg = Leg.GetBushTripLegs(1).Last();
            // After a zero-second flight the leg stays incomplete and the pilot book gains no
            // entry.
            hop(leg, 0);
            Assert.False(new Leg(leg.Id).Completed);
            Assert.Equal(flights, PilotLog.GetTotalFlightNumber());
            // A 60 s flight enters the pilot book and completes the leg; GetAllPilotLogs is
            // expected to list that new entry first.
            hop(leg, 60);
            Assert.True(new Leg(leg.Id).Completed);
            Assert.Equal(PilotLog.GetAllPilotLogs().First().Id, new Leg(leg.Id).PilotBookId);
        }

        [Fact]
        public void AReaderHoldsItsConnectionUntilDisposedAndANewNameGetsOne()
        {
            Task write;
            using (SQLiteDataReader reader = Database.GetDalviVioReader("SELECT speed FROM settings"))
            {
                // The write has to wait while the reader is open. Wait(500) returning false shows
                // it was blocked, and it finishes once the reader is disposed.
                write = Task.Run(() => Database.DalviVioWrite("UPDATE settings SET speed=speed"));
                Assert.False(write.Wait(500));
                Assert.True(reader.Read());
            }
            Assert.True(write.Wait(10000));

            // A name not opened before gets its own connection, which is released at the end.
            SqliteConn.OpenConn("EXTRA", "\\extra.sqlite");
            Assert.NotNull(SqliteConn.GetInstance().GetConnection("EXTRA"));
            SqliteConn.GetInstance().ReleaseConn("EXTRA");
        }

        [Fact]
        public void AFlightPlanFileIsLetGoOnceRead()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "hop.pln"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><SimBase.Document><FlightPlan.FlightPlan>" +
                "<ATCWaypoint id=\"KSEA\"><ATCWaypointType>Airport</ATCWaypointType><WorldPosition>N47° 26' 56.40\",W122° 18' 32.40\",+000433.00</WorldPosition></ATCWaypoint>" +
                "</FlightPlan.FlightPlan></SimBase.Document>");
            Assert.Equal("KSEA", new Fpl("hop.pln", folder).ConvertToFpl().Single().description);
            // Opening with FileShare.None throws an IOException if Fpl still holds the file;
            // opening and closing it at once is the check.
            using (File.Open(Path.Combine(folder, "hop.pln"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
        }

        [Fact]
        public void NoFlightStartsAwayFromAnAirport()
        {
            Aircraft aircraft = new Aircraft { Location = new Location(10, 10), OnGround = false, AltitudeAbvGround = 500 };
            // Nothing lies near 10,10, so with no leg the aircraft stays Ready.
            new FlightController().Evaluate(aircraft, null, new Weather());
            Assert.Equal(EStatus.Ready, aircraft.Status);
        }
    }
}
