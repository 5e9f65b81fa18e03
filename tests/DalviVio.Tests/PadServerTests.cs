using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DalviVio.Tests
{
    /// <summary>
    /// The pad server's routes, called over HTTP on the running program, with the test scenery
    /// imported through navdatareader and the simulator stand-in's file as the simulator.
    /// </summary>
    public class PadServerTests : IClassFixture<ProgramFixture>
    {
        /// <summary>
        /// One fixture instance serves every fact in the class, so state left by one fact is seen
        /// by the facts after it.
        /// </summary>
        private readonly ProgramFixture program;

        public PadServerTests(ProgramFixture program)
        {
            this.program = program;
        }

        private JToken json(string pathAndQuery)
        {
            return JToken.Parse(program.Get(pathAndQuery));
        }

        /// <summary>
        /// Runs a single-value query on the settings database through a connection the fixture
        /// opens, disposing both the connection and the command afterwards.
        /// </summary>
        private object stored(string sql)
        {
            using (SQLiteConnection conn = program.Settings())
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                return cmd.ExecuteScalar();
            }
        }

        private void simulator(string changes)
        {
            // Merge overwrites the named properties and keeps the rest, so a caller lists only the
            // values it changes; the whole file is rewritten each time.
            JObject sim = JObject.Parse(File.ReadAllText(program.SimulatorFile));
            sim.Merge(JObject.Parse(changes));
            File.WriteAllText(program.SimulatorFile, sim.ToString());
        }

        [Fact]
        public void SettingSetRoutesStoreGoodValuesAndKeepOnBadOnes()
        {
            // tz=20, brightness=12 and contrast=maybe must leave their settings as they were.
            // TimeZone stays -5 from the line before, and Brightness and HighContrast stay 0 and
            // false.
            program.Get("/api/setting/speed/set?speed=150");
            program.Get("/api/setting/time/set?tz=-5");
            program.Get("/api/setting/time/set?tz=20");
            program.Get("/api/setting/display/gps/set?color=blue");
            program.Get("/api/setting/brightness/set?brightness=12");
            program.Get("/api/setting/notification/time/set?time=9");
            program.Get("/api/setting/display/contrast/set?contrast=maybe");
            JToken settings = json("/api/setting/get");
            Assert.Equal(150, (int)settings["Speed"]);
            Assert.Equal(-5, (int)settings["TimeZone"]);
            Assert.Equal("blue", (string)settings["GpsIcon"]);
            Assert.Equal(0, (int)settings["Brightness"]);
            Assert.False((bool)settings["HighContrast"]);
            // The query joins four columns into one text with ||, so string.Join receives that
            // single value and returns it as stored.
            Assert.Equal("150|-5|blue|9", string.Join("|", stored("SELECT speed || '|' || timezone || '|' || gps_icon || '|' || notification_time FROM settings")));
        }

        [Fact]
        public void VisualSettingsAreKeptPerClient()
        {
            // Visual settings are kept per client number. Values set for client 1 must leave
            // client 0 at font size 1 and polyline width 3, and width=abc leaves the GPS icon
            // width at 0.
            program.Get("/api/setting/fontsize/set?size=3&client=1");
            program.Get("/api/setting/gpssize/set?width=abc&client=1");
            program.Get("/api/setting/polylinewidth/set?width=5&client=1");
            JToken browser = json("/api/setting/visuals/get?client=1");
            JToken panel = json("/api/setting/visuals/get?client=0");
            Assert.Equal(3, (int)browser["FontSize"]);
            Assert.Equal(5, (int)browser["PolylineWidth"]);
            Assert.Equal(0, (int)browser["GpsIconWidth"]);
            Assert.Equal(1, (int)panel["FontSize"]);
            Assert.Equal(3, (int)panel["PolylineWidth"]);
        }

        [Fact]
        public void FastswapSetUpdatesTheApplicationsWithoutAddingAny()
        {
            // The count is read first so the fact holds for whatever applications the database
            // starts with. The posted list changes Map and Notepad but must add no row.
            long count = (long)stored("SELECT COUNT(*) FROM applications");
            program.Get("/api/setting/fastswap/set?fastswap=" + WebUtility.UrlEncode("[{\"Name\":\"Map\",\"Fastswap\":false,\"Order\":-1},{\"Name\":\"Notepad\",\"Fastswap\":true,\"Order\":0}]"));
            JToken list = json("/api/setting/fastswap/get");
            Assert.Equal(count, list.Count());
            Assert.False((bool)list.Single(a => (string)a["Name"] == "Map")["Fastswap"]);
            Assert.Equal(0, (int)list.Single(a => (string)a["Name"] == "Notepad")["Order"]);
        }

        [Fact]
        public void FiltersMapsShortcutsAndPdfQualityAreStored()
        {
            // Invalid values change nothing: airportRange=abc leaves 100, and ndb=maybe leaves
            // false.
            program.Get("/api/filter/save?vor=true&airportRange=abc&ndb=maybe");
            program.Get("/api/setting/map/mode/save?aerial=false&osm=true");
            program.Get("/api/pad/map/mode/set?mode=d");
            program.Get("/api/setting/shortcut/set?shmodifier=lctrl&shkeycode=70");
            // The second quality, 250, is refused, so 300 stays. The route returns it as a string,
            // while SQLite hands the column back as a long, hence 300L.
            program.Get("/api/setting/pdf/quality/set?quality=300");
            program.Get("/api/setting/pdf/quality/set?quality=250");
            JToken filters = json("/api/filter/load");
            Assert.True((bool)filters["Vor"]);
            Assert.False((bool)filters["Ndb"]);
            Assert.Equal(100, (int)filters["AirportRange"]);
            JToken map = json("/api/setting/map/mode/load");
            Assert.False((bool)map["Aerial"]);
            Assert.True((bool)map["OpenStreetMap"]);
            Assert.Equal("d", (string)map["Background"]);
            Assert.Equal(70, (int)json("/api/setting/shortcut/get")["showhide"]["Keycode"]);
            Assert.Equal("300", (string)json("/api/setting/pdf/quality/get")["quality"]);
            Assert.Equal(300L, stored("SELECT pdf_quality FROM settings"));
        }

        [Fact]
        public void StaticFilesAreServedByTypeAndNothingOutsideThePadFolder()
        {
            // The content type follows the file extension, html and png here.
            var index = program.Send("/");
            Assert.Equal(HttpStatusCode.OK, index.StatusCode);
            Assert.Equal("text/html", index.Content.Headers.ContentType.MediaType);
            var chart = program.Send("/demo/chart/chart.png");
            Assert.Equal("image/png", chart.Content.Headers.ContentType.MediaType);
            // secret.js really exists, so the 404 for the encoded ../ shows the path is refused,
            // not merely missing. Unknown API routes and plain unknown paths get 404 as well.
            File.WriteAllText(Path.Combine(program.Folder, "secret.js"), "x");
            Assert.Equal(HttpStatusCode.NotFound, program.Send("/..%2Fsecret.js").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, program.Send("/missing.css").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, program.Send("/api/unknown").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, program.Send("/nothing").StatusCode);
        }

        [Fact]
        public void NavdataImportFillsTheAirportAndNavaidRoutes()
        {
            // The import reported it was running, and by now completion reads 100% and the
            // settings mark navdata as imported.
            Assert.Equal("{\"running\":\"true\"}", program.ImportAnswer);
            Assert.Equal("100%", (string)json("/api/navdata/ready")["completion"]);
            Assert.True((bool)json("/api/setting/get")["NavdataImported"]);

            // Within 20 NM of (47.45, -122.3) only KSEA and KBFI come back, in that order;
            // widening to 200 NM adds a third airport.
            string[] near = json("/api/airport/near?lat=47.45&lng=-122.3&range=20").Select(a => (string)a["name"]).ToArray();
            Assert.Equal(new[] { "KSEA", "KBFI" }, near);
            Assert.Equal(3, json("/api/airport/near?lat=47.45&lng=-122.3&range=200").Count());
            // Lowercase ksea still finds the airport. An ident with a quote gets {}.
            JToken ksea = json("/api/airport/info?icao=ksea");
            Assert.Equal("119.900", (string)ksea["TowerFrequency"]);
            Assert.Equal("121.700", (string)ksea["GroundFrequency"]);
            Assert.Equal(2, ksea["Runways"].Count());
            Assert.Equal(47.47, (double)ksea["TopLeftBound"]["Latitude"]);
            Assert.Equal(-122.29, (double)ksea["BottomRightBound"]["Longitude"]);
            Assert.Equal("{}", program.Get("/api/airport/info?icao=KS'A"));
            Assert.Equal("KBFI", (string)json("/api/airport/search?search=boeing")[0]["Ident"]);
            Assert.Equal(2, json("/api/airport/taxiways?icao=KSEA").Count());
            Assert.Equal("GA", (string)json("/api/airport/parkings?icao=KSEA")[0]["Name"]);
            Assert.Equal("SEA", (string)json("/api/vor/near?lat=47.45&lng=-122.3")[0]["Ident"]);
            Assert.Equal("BF", (string)json("/api/ndb/near?lat=47.45&lng=-122.3&range=50")[0]["Ident"]);
            // No NDB lies within 10 NM of (45.5, -122.6), so the answer is an empty list rather
            // than an error.
            Assert.Empty(json("/api/ndb/near?lat=45.5&lng=-122.6&range=10"));
            // An intersection is looked up by name and region together, and reports the VOR it is
            // tied to.
            Assert.Equal("SEA", (string)json("/api/intersection/info?name=BLAKO&region=K1")[0]["VorIdent"]);
            Assert.Equal("15", (string)json("/api/magvar?lat=47.45&lng=-122.3")["magvar"]);
        }

        [Fact]
        public void FlightPlanFilesOpenSaveListAndDelete()
        {
            // Flight plans live in the fpl folder of the program's home, and paths given to the
            // routes are relative to it.
            string fpl = Path.Combine(program.Home, "fpl");
            File.WriteAllText(Path.Combine(fpl, "test.pln"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><SimBase.Document><FlightPlan.FlightPlan>" +
                "<ATCWaypoint id=\"KSEA\"><ATCWaypointType>Airport</ATCWaypointType><WorldPosition>N47° 26' 56.40\",W122° 18' 32.40\",+000433.00</WorldPosition></ATCWaypoint>" +
                "<ATCWaypoint id=\"SEA\"><ATCWaypointType>VOR</ATCWaypointType><WorldPosition>N47° 26' 7.44\",W122° 18' 34.92\",+000000.00</WorldPosition><ICAO><ICAORegion>K1</ICAORegion><ICAOIdent>SEA</ICAOIdent></ICAO></ATCWaypoint>" +
                "<ATCWaypoint id=\"BLAKO\"><ATCWaypointType>Intersection</ATCWaypointType><WorldPosition>N47° 37' 24.96\",W122° 22' 19.92\",+000000.00</WorldPosition><ICAO><ICAORegion>K1</ICAORegion><ICAOIdent>BLAKO</ICAOIdent></ICAO></ATCWaypoint>" +
                "<ATCWaypoint id=\"XYZ\"><ATCWaypointType>VOR</ATCWaypointType><WorldPosition>N47° 35' 0.00\",W122° 20' 0.00\",+000000.00</WorldPosition><ICAO><ICAORegion>K1</ICAORegion><ICAOIdent>XYZ</ICAOIdent></ICAO></ATCWaypoint>" +
                "<ATCWaypoint id=\"KBFI\"><ATCWaypointType>Airport</ATCWaypointType><WorldPosition>N47° 31' 48.00\",W122° 18' 7.20\",+000021.00</WorldPosition></ATCWaypoint>" +
                "</FlightPlan.FlightPlan></SimBase.Document>");
            // Descriptions follow the waypoint type: an airport shows its ident, a VOR its ident
            // and frequency, an intersection its name and region.
            JToken waypoints = json("/api/flightplan/file/open?path=test.pln");
            // XYZ is a VOR that the navdata does not hold.
            Assert.Equal(new[] { "KSEA", "SEA : 116.800", "BLAKO - K1", "XYZ", "KBFI" }, waypoints.Select(w => (string)w["description"]));
            // 47° 26' 56.40" = 47 + 26/60 + 56.40/3600 = 47.449.
            Assert.Equal(47.449, (double)waypoints[0]["location"]["lat"], 3);

            // Four segments join each waypoint to the next, 0-1 through 3-4, each with distance 1
            // and heading 0.
            string segments = "[" + string.Join(",", Enumerable.Range(0, 4).Select(i => "{\"Departure\":" + waypoints[i] + ",\"Arrival\":" + waypoints[i + 1] + ",\"Distance\":1,\"Heading\":0}")) + "]";
            program.Get("/api/flightplan/save?fp=" + WebUtility.UrlEncode(segments));
            Assert.Equal(4, json("/api/flightplan/load").Count());
            program.Get("/api/flightplan/segment/current/set?segment=1");
            Assert.Equal(1, (int)json("/api/flightplan/segment/current/get")["current"]);
            // A name that climbs with ../ is refused with badName. A plain name writes out.pln,
            // titled from the first departure and the last arrival, and reopening it gives back
            // the same five descriptions.
            Assert.Equal("badName", (string)json("/api/flightplan/file/save?name=..%2Fout")["status"]);
            Assert.Equal("true", (string)json("/api/flightplan/file/save?name=out")["success"]);
            Assert.Contains("<Title>KSEA to KBFI</Title>", File.ReadAllText(Path.Combine(fpl, "out.pln")));
            Assert.Equal(new[] { "KSEA", "SEA : 116.800", "BLAKO - K1", "XYZ", "KBFI" }, json("/api/flightplan/file/open?path=out.pln").Select(w => (string)w["description"]));
            // The list is sorted here so the check does not depend on the order the route returns.
            Assert.Equal(new[] { "out.pln", "test.pln" }, json("/api/flightplan/list").Select(f => (string)f).OrderBy(f => f));
            program.Get("/api/flightplan/delete?path=out.pln");
            Assert.False(File.Exists(Path.Combine(fpl, "out.pln")));
        }

        /// <summary>
        /// The raw text of the server's answer to a request written on a socket, up to the close
        /// of the connection; body, when given, is sent after the first answer.
        /// </summary>
        private static string raw(string request, string body = null)
        {
            // The socket uses the fixture's port. A 10 s receive timeout stops a silent server
            // from blocking the fact indefinitely.
            using (TcpClient client = new TcpClient("127.0.0.1", 18086))
            {
                client.ReceiveTimeout = 10000;
                NetworkStream stream = client.GetStream();
                byte[] bytes = Encoding.ASCII.GetBytes(request);
                stream.Write(bytes, 0, bytes.Length);
                MemoryStream answer = new MemoryStream();
                byte[] buffer = new byte[4096];
                int read;
                // With a body, the first read takes the interim answer before the body is written,
                // as a client answering Expect: 100-continue does.
                if (body != null)
                {
                    read = stream.Read(buffer, 0, buffer.Length);
                    answer.Write(buffer, 0, read);
                    bytes = Encoding.ASCII.GetBytes(body);
                    stream.Write(bytes, 0, bytes.Length);
                }
                // Reading until Read returns 0 ends only when the server closes the connection
                // after its answer.
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    answer.Write(buffer, 0, read);
                }
                return Encoding.ASCII.GetString(answer.ToArray());
            }
        }

        [Fact]
        public void ARepeatedHeaderOrAnExpectedContinueGetsItsAnswer()
        {
            // Two Accept headers must not break parsing. The POST first gets 100 Continue, then,
            // after its two-byte body, 404 for POST on this route.
            Assert.StartsWith("HTTP/1.1 200 OK\r\n", raw("GET /api/pad HTTP/1.1\r\nHost: 127.0.0.1\r\nAccept: text/html\r\nAccept: */*\r\n\r\n"));
            string answer = raw("POST /api/pad HTTP/1.1\r\nHost: 127.0.0.1\r\nExpect: 100-continue\r\nContent-Length: 2\r\n\r\n", "{}");
            Assert.StartsWith("HTTP/1.1 100 Continue\r\n\r\nHTTP/1.1 404 Not Found\r\n", answer);
        }

        [Fact]
        public void AircraftStatusFollowsTheSimulatorAndTeleportMovesIt()
        {
            // The speed shows as 12kt only once the program has read the changed file, hence the
            // wait.
            simulator("{\"PLANE LATITUDE\":47.449,\"PLANE LONGITUDE\":-122.309,\"SIM ON GROUND\":1,\"SURFACE RELATIVE GROUND SPEED\":12,\"IS SLEW ACTIVE\":0}");
            ProgramFixture.WaitFor(() => (string)json("/api/aircraft/status")["speed"] == "12kt", "simulator data");
            Assert.Equal("47.449", (string)json("/api/aircraft/status")["reallat"]);
            Assert.Equal("15", (string)json("/api/weather")["Temperature"]);

            // A teleport answers [] and writes the new latitude straight into the simulator file.
            // With agl=1 and altitude 0 it answers slewneeded while slew is off in the file.
            Assert.Equal("[]", program.Get("/api/aircraft/teleport?latitude=47.53&longitude=-122.30&altitude=1000"));
            Assert.Equal(47.53, (double)JObject.Parse(File.ReadAllText(program.SimulatorFile))["PLANE LATITUDE"]);
            ProgramFixture.WaitFor(() => (string)json("/api/aircraft/status")["reallat"] == "47.53", "teleported position");
            Assert.Equal("slewneeded", (string)json("/api/aircraft/teleport?latitude=47.53&longitude=-122.30&altitude=0&agl=1")["error"]);
        }

        [Fact]
        public void FlightsThroughTheSimulatorLeaveOnePilotBookEntry()
        {
            // The count is taken first, so the fact holds whatever the book held before.
            int before = (int)json("/api/pilot/stats")["Flights"];
            // A flight of more than 30 s from KSEA to KBFI, then a hop of a few seconds.
            fly(47.449, -122.309, 47.53, -122.302, 32);
            fly(47.53, -122.302, 47.449, -122.309, 3);
            JToken book = json("/api/pilot/book/load");
            Assert.Equal(before + 1, book.Count());
            Assert.Equal("KBFI", (string)book[0]["Arrival"]);
            Assert.Equal("Boeing Field King Co Intl", (string)book[0]["ArrivalName"]);
            int id = (int)book[0]["Id"];
            JToken log = json("/api/pilot/log/get?id=" + id);
            Assert.True(log["Track"].Count() >= 2);
            JToken stats = json("/api/pilot/stats");
            Assert.Equal(before + 1, (int)stats["Flights"]);
            // KSEA to KBFI is 0.081 degrees of latitude, about 4.9 NM, so the distance is at least
            // 4.
            Assert.True((int)stats["Distance"] >= 4);
            Assert.Contains(json("/api/logs/get/all"), l => ((string)l["Message"]).StartsWith("Landed at KBFI"));

            // Deleting the entry brings the whole book back to its earlier size.
            program.Get("/api/pilot/log/delete?id=" + id);
            Assert.Equal(before, json("/api/pilot/book/all").Count());
        }

        private void fly(double fromLat, double fromLon, double toLat, double toLon, int seconds)
        {
            // Each leg is on the ground, then airborne for the given seconds, then on the ground
            // at the destination. The 2.5 s pauses give the program time to read each state from
            // the file.
            simulator("{\"PLANE LATITUDE\":" + fromLat + ",\"PLANE LONGITUDE\":" + fromLon + ",\"SIM ON GROUND\":1,\"PLANE ALT ABOVE GROUND\":0}");
            Thread.Sleep(2500);
            simulator("{\"SIM ON GROUND\":0,\"PLANE ALT ABOVE GROUND\":500,\"PLANE ALTITUDE\":900,\"AIRSPEED INDICATED\":90}");
            Thread.Sleep(seconds * 1000);
            simulator("{\"PLANE LATITUDE\":" + toLat + ",\"PLANE LONGITUDE\":" + toLon + ",\"SIM ON GROUND\":1,\"PLANE ALT ABOVE GROUND\":0}");
            Thread.Sleep(2500);
        }

        [Fact]
        public void TranscriptLinesOfTheKindsSwitchedOnShowInTheLogs()
        {
            long start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // The Suggested line is of a kind not switched on, so only the ATC and Pilot lines
            // must appear among the Browser logs after start.
            File.AppendAllText(program.Transcript, "ATC: N123AB, cleared for takeoff\nSuggested: Cleared for takeoff, N123AB\nPilot: Ready for departure\n");
            ProgramFixture.WaitFor(() => json("/api/logs/get?start=" + start + "&source=Browser").Count() >= 2, "transcript in the logs", 20);
            string[] messages = json("/api/logs/get?start=" + start + "&source=Browser").Select(l => (string)l["Message"]).ToArray();
            Assert.Contains("ATC: N123AB, cleared for takeoff", messages);
            Assert.Contains("Pilot: Ready for departure", messages);
            Assert.DoesNotContain(messages, m => m.StartsWith("Suggested"));
            // A start that is not a number gives an empty list.
            Assert.Equal("[]", program.Get("/api/logs/get?start=abc"));
        }

        [Fact]
        public void LicenceGatedRoutesAnswerAsUnlicensed()
        {
            Assert.Equal("unavailable", (string)json("/api/weather/awc/get?icao=KSEA")["Weather"]);
            Assert.Equal("unavailable", (string)json("/api/bushtrip/open?id=1")["bushtrip"]);
            // Name checks still answer: an empty name gives emptyname, and ../doc gives badname.
            Assert.Equal("invalid", (string)json("/api/document/download?url=http%3A%2F%2Fexample%2Fa.pdf&name=doc")["status"]);
            Assert.Equal("emptyname", (string)json("/api/document/download?name=")["status"]);
            Assert.Equal("badname", (string)json("/api/document/download?name=..%2Fdoc")["status"]);
            Assert.Equal("empty", (string)json("/api/document/folder/list?path=/documents")["document"]);
            // An empty documents folder is reported as empty, and the image list answers with the
            // demo chart.
            Assert.Equal("/demo/chart/chart.png", (string)json("/api/document/image/list?path=/documents/x")[0]["name"]);
        }

        [Fact]
        public void DocumentPagesAreServedAndDeleteRemovesTheFolder()
        {
            string folder = Path.Combine(program.ProgramFolder, "MSFSPad", "documents", "served", "kbfi");
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(program.ProgramFolder, "MSFSPad", "demo", "chart", "chart.png"), Path.Combine(folder, "kbfi_001.png"));
            // The page is requested with the documents prefix doubled in the URL and must come
            // back as PNG.
            Assert.Equal("image/png", program.Send("/documents//documents/served/kbfi/kbfi_001.png").Content.Headers.ContentType.MediaType);
            // Deleting a documents path removes the folder together with the page inside it.
            program.Get("/api/document/delete?path=" + WebUtility.UrlEncode("/documents/served"));
            Assert.False(Directory.Exists(Path.Combine(program.ProgramFolder, "MSFSPad", "documents", "served")));
        }

        [Fact]
        public void ASecondInstanceIsRefused()
        {
            // The second copy shows an Already running message. Once OK is pressed it must exit
            // within 20 s, while the first copy keeps running.
            Process second = Process.Start(new ProcessStartInfo(Path.Combine(program.ProgramFolder, "DalviVio"), "DalviVio.exe") { WorkingDirectory = program.ProgramFolder, UseShellExecute = false });
            ProgramFixture.Click("OK", "Already running");
            Assert.True(second.WaitForExit(20000));
            Assert.False(program.Process.HasExited);
        }

        [Fact]
        public void RemovingTheSimulatorFileDisconnectsUntilItIsBack()
        {
            long start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            string sim = File.ReadAllText(program.SimulatorFile);
            // Deleting the file must log a disconnection, and writing the saved text back must log
            // a new connection, with the program still running.
            File.Delete(program.SimulatorFile);
            ProgramFixture.WaitFor(() => json("/api/logs/get?start=" + start).Any(l => (string)l["Message"] == "Simconnect Disconnected"), "disconnection");
            File.WriteAllText(program.SimulatorFile, sim);
            ProgramFixture.WaitFor(() => json("/api/logs/get?start=" + start).Any(l => (string)l["Message"] == "Connected to Simconnect"), "new connection");
            Assert.False(program.Process.HasExited);
        }

        [Fact]
        public void NotepadAndApiKeysAreKept()
        {
            program.Get("/api/notepad/save?content=" + WebUtility.UrlEncode("taxi via A"));
            // The notepad text comes back URL-encoded, spaces as %20. The API key loses its
            // trailing space, and an unknown provider gets {}.
            Assert.Equal("taxi%20via%20A", (string)json("/api/notepad/load")["content"]);
            program.Get("/api/apikey/save?bing=abc%20");
            Assert.Equal("abc", (string)json("/api/apikey/get?provider=bing")["bing"]);
            Assert.Equal("{}", program.Get("/api/apikey/get?provider=other"));
        }

        [Fact]
        public void TheClipboardsTextIsReturned()
        {
            const string metar = "LSZH 141650Z 25012KT";
            // xclip -i reads the text from standard input and, with -quiet, stays in the
            // foreground serving the selection. Closing stdin hands over the text, and the process
            // is killed in finally once the check is done.
            using (Process xclip = Process.Start(new ProcessStartInfo("xclip", "-quiet -selection clipboard -i") { UseShellExecute = false, RedirectStandardInput = true }))
            {
                xclip.StandardInput.Write(metar);
                xclip.StandardInput.Close();
                try
                {
                    ProgramFixture.WaitFor(() => (string)json("/api/clipboard/get")["ClipboardContent"] == metar, "the clipboard's text in /api/clipboard/get", 15);
                }
                finally
                {
                    xclip.Kill();
                }
            }
        }
    }
}
