/*
 * Checks the pure rules beneath the pad's routes by calling them directly, without the running
 * program. Each fact builds its own inputs inline, so the facts share no state and can run in any
 * order.
 */
using System;
using System.Text;
using DalviVio.Core;
using DalviVio.Core.Model;
using Xunit;

namespace DalviVio.Tests
{
    /// <summary>
    /// The rules under the pad's routes: positions, geodesy, input checks, HTTP parsing and
    /// building, version comparison.
    /// </summary>
    public class CoreRulesTests
    {
        [Fact]
        public void WorldPositionsParseInEveryHemisphereAndRoundTrip()
        {
            // Degrees, minutes and seconds fold into decimal degrees: 47 + 27/60 + 49.45/3600 =
            // 47.46374. The W prefix makes 122° 18' 42.20" negative, -122.31172, and the S and E
            // in the second string give -33.94639 and +151.17722.
            Location seattle = new Location("N47° 27' 49.45\",W122° 18' 42.20\",+000433.00");
            Assert.Equal(47.46374, seattle.Latitude, 4);
            Assert.Equal(-122.31172, seattle.Longitude, 4);
            Location sydney = new Location("S33° 56' 47.00\",E151° 10' 38.00\",+000021.00");
            Assert.Equal(-33.94639, sydney.Latitude, 4);
            Assert.Equal(151.17722, sydney.Longitude, 4);
            // Formatting a position back to its string and parsing it again must land within four
            // decimals of the start.
            Location back = new Location(seattle.ToCoord().ToGpsCoords());
            Assert.Equal(seattle.Latitude, back.Latitude, 4);
            Assert.Equal(seattle.Longitude, back.Longitude, 4);
            // An unknown hemisphere letter such as X must throw FormatException.
            Assert.Throws<FormatException>(() => new Location("X47° 27' 49.45\",W122° 18' 42.20\""));
        }

        [Fact]
        public void DistancesHeadingsAndBoxes()
        {
            // One degree of latitude comes to 60.04 nautical miles. The four-number overload,
            // whose two points are one degree apart in a single coordinate at the equator, gives
            // the same.
            Assert.Equal(60.04, Geolocation.GetDistanceInNM(new Location(0, 0), new Location(1, 0)), 2);
            Assert.Equal(60.04, Geolocation.GetDistanceInNM(0, 0, 0, -1), 2);
            // The three-argument form takes the variation off the course: east is 90, and 90 - 15
            // = 75; north is 0, and 0 - 10 wraps to 350. The two-argument form adds instead: 350 +
            // 15 = 365 wraps to 5.
            Assert.Equal(90, Geolocation.GetTrueHeading(new Location(0, 0), new Location(0, 1), 0), 6);
            Assert.Equal(75, Geolocation.GetTrueHeading(new Location(0, 0), new Location(0, 1), 15), 6);
            Assert.Equal(350, Geolocation.GetTrueHeading(new Location(0, 0), new Location(1, 0), 10), 6);
            Assert.Equal(5, Geolocation.GetTrueHeading(350, 15), 6);
            // Latitude moves 60 NM / 60 = 1 degree each way. At latitude 60 a degree of longitude
            // is only cos 60 = 0.5 as long, so the box spans 2 degrees each way, from 8 to 12.
            BoundingBox box = BoundingBox.GetBoundingBox(new Location(60, 10), 60);
            Assert.Equal(59, box.MinPoint.Latitude, 6);
            Assert.Equal(61, box.MaxPoint.Latitude, 6);
            Assert.Equal(8, box.MinPoint.Longitude, 6);
            Assert.Equal(12, box.MaxPoint.Longitude, 6);
        }

        [Fact]
        public void InputChecks()
        {
            // Refused inputs are empty strings, quotes, exponent notation, numbers beyond the
            // 32-bit int range, and paths with .. or a Windows drive. MsfsEncode drops the accent
            // from é and removes <, > and !.
            Assert.True(WebSec.IsAlphanum("KSEA1"));
            Assert.False(WebSec.IsAlphanum("KS'A"));
            Assert.False(WebSec.IsAlphanum(""));
            Assert.True(WebSec.IsBool("false"));
            Assert.False(WebSec.IsBool("1"));
            Assert.True(WebSec.IsDouble("-122.5"));
            Assert.False(WebSec.IsDouble("1e5"));
            Assert.False(WebSec.IsDouble("abc"));
            Assert.True(WebSec.IsInt("-12"));
            Assert.False(WebSec.IsInt("99999999999"));
            Assert.True(WebSec.IsLfiSafe("/documents/charts/ksea"));
            Assert.False(WebSec.IsLfiSafe("charts/../../secret"));
            Assert.False(WebSec.IsLfiSafe("C:\\Windows"));
            Assert.Equal("Lac Leman view", WebSec.MsfsEncode("Lac Léman <view>!"));
        }

        [Fact]
        public void RequestsParseOnCrlfAndResponsesCarryTheirLength()
        {
            HTTPRequest request = new HTTPRequest("GET /api/airport/info?icao=KSEA HTTP/1.1\r\nHost: 127.0.0.1:18086\r\nAccept: */*\r\n\r\n");
            Assert.Equal("GET", request.Method);
            Assert.Equal("/api/airport/info", request.Path);
            Assert.Equal("icao=KSEA", request.Querystring);
            Assert.Equal("127.0.0.1:18086", request.Headers["Host"]);
            // A DELETE request line leaves Path null, so not every method is accepted.
            Assert.Null(new HTTPRequest("DELETE /x HTTP/1.1\r\n\r\n").Path);

            HTTPResponseBuilder builder = new HTTPResponseBuilder { ContentType = "application/json", ResponseBody = Encoding.UTF8.GetBytes("{\"é\":1}") };
            string response = Encoding.UTF8.GetString(builder.BuildResponse());
            // Content-Length counts bytes, not characters: {"é":1} is 7 characters, but é takes
            // two bytes in UTF-8, so the length is 8.
            Assert.StartsWith("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 8\r\n", response);
            Assert.EndsWith("\r\n\r\n{\"é\":1}", response);
            Assert.StartsWith("HTTP/1.1 404 Not Found\r\n", Encoding.UTF8.GetString(builder.Build404Response()));
        }

        [Fact]
        public void VersionsCompareOnTheirFirstThreeParts()
        {
            Assert.True(new ProductVersion { Number = "1.10.0.0" }.IsNewerThan("1.9.9.9"));
            Assert.False(new ProductVersion { Number = "1.2.3.9" }.IsNewerThan("1.2.3.0"));
            Assert.False(new ProductVersion { Number = "0.9.0.0" }.IsNewerThan("1.0.0.0"));
        }
    }
}
