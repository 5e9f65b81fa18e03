/*
 * Runs the local HTTP front end for the pad. GetResponse takes a parsed HTTPRequest and answers
 * only GET. Paths with an extension are served as files from the MSFSPad web folder, "/" serves
 * index.html, and paths under /api/ go to one private handler per route. Each handler splits the
 * raw querystring on '&' and '=', checks values with regexes or WebSec helpers, and reads or
 * changes shared state held by the IApplicationController (aircraft, pad, settings, segments,
 * current segment and leg) or by static model classes, then returns a UTF-8 JSON body. Two routes
 * start background work, a navdata import thread and a PDF download task, whose progress is read
 * back by companion polling routes. Anything flagged as a bad request ends as a 404.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using DalviVio.Class;
using DalviVio.Core;
using DalviVio.Core.Class.Model;
using DalviVio.Core.Class.Util;
using DalviVio.Core.Enum;
using DalviVio.Core.Model;
using DalviVio.Presentation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Location = DalviVio.Core.Location;
using Map = DalviVio.Core.Class.Model.Map;

namespace DalviVio
{
    /// <summary>
    /// Holds no per-request state. index is the only field changed after construction, so one
    /// instance can answer every request, with all shared data reached through _appController and
    /// static model classes.
    /// </summary>
    public class MSFSPadController
    {
        /// <summary>
        /// Counts getPlaneStatus calls modulo 99. The key comparison in planeStatus runs only when
        /// this is 0, so on calls 1, 100, 199 and so on, and aircraft.Msfs keeps the last result in
        /// between.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Root folder of the served web content. Request paths are appended to it as they are, so
        /// they supply their own leading '/'; resolveWebPath normalises the joined result.
        /// </summary>
        private string webFolderPath = Program.GetDirectory() + "/MSFSPad";
        /// <summary>
        /// Every handler encodes its JSON or text body with this UTF-8 encoding, which matches the
        /// charset declared for HTML responses.
        /// </summary>
        private readonly Encoding enc = Encoding.UTF8;
        /// <summary>
        /// Shared application state. Aircraft position, pad, settings, weather, flight-plan
        /// segments, current segment and current leg are all read or written through it by the
        /// handlers below, so changes made by one route are seen by the next.
        /// </summary>
        private IApplicationController _appController;

        public MSFSPadController(IApplicationController appController)
        {
            // Only stores the controller; webFolderPath and enc come from their field
            // initialisers, and index starts at 0, so the first status poll runs the key check.
            _appController = appController;
        }

        /// <summary>
        /// Get response
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public byte[] GetResponse(HTTPRequest req)
        {
            // A fresh builder per request. Handlers fill only ResponseBody and ContentType, and
            // the last step picks BuildResponse or Build404Response from badRequest; a request
            // with a null Path gets the 404 at once.
            HTTPResponseBuilder response = new HTTPResponseBuilder();

            //indicate incorrect request
            bool badRequest = false;

            //empty request
            if (req.Path == null) return response.Build404Response();

            // Only GET is routed. Any other method sets badRequest and ends as a 404 without
            // looking at the path.
            if (req.Method == "GET")
            {
                // The bare root maps to webFolderPath + "/" + "index.html", so the page is read
                // from the web folder itself.
                if (req.Path == "/")
                {
                    response.ResponseBody = File.ReadAllBytes(webFolderPath + req.Path + "index.html");
                    response.ContentType = "text/html; charset=UTF-8";
                }
                else
                {
                    //request for static components
                    if (req.Path.Contains("."))
                    {
                        // The extension is the text after the last '.', lowercased, so
                        // "/app.min.JS" gives "js". An extension not listed below reaches the
                        // default case, which leaves badRequest false and sets no body or content
                        // type here.
                        string extension = req.Path.Split('.').Last().ToLower();

                        switch (extension)
                        {
                            case "html":
                                // Any read error, including a missing file or the
                                // UnauthorizedAccessException that resolveWebPath throws for paths
                                // outside the web folder, is swallowed and turned into a 404. The
                                // same pattern repeats for every extension below.
                                try
                                {
                                    // html, js, css, map and ico paths go to resolveWebPath
                                    // without URL decoding, so a file requested as "a%20b.js" must
                                    // carry that literal text in its name on disk.
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(req.Path));
                                    response.ContentType = "text/html; charset=UTF-8";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            case "js":
                                try
                                {
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(req.Path));
                                    response.ContentType = "application/javascript";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            case "css":
                                try
                                {
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(req.Path));
                                    response.ContentType = "text/css";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            // Source map files are served with the JSON content type.
                            case "map":
                                try
                                {
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(req.Path));
                                    response.ContentType = "application/json";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            case "ico":
                                try
                                {
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(req.Path));
                                    response.ContentType = "image/x-icon";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            case "png":
                                try
                                {
                                    // Image paths are URL-decoded, and a leading "/documents/"
                                    // (any number of slashes around it) collapses to "/". For
                                    // example "/documents/charts/a%20b.png" becomes "/charts/a
                                    // b.png", which is then resolved inside the web folder.
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(Regex.Replace(WebUtility.UrlDecode(req.Path), "^\\/+documents\\/+", "/")));
                                    response.ContentType = "image/png";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            case "jpg":
                                try
                                {
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(Regex.Replace(WebUtility.UrlDecode(req.Path), "^\\/+documents\\/+", "/")));
                                    response.ContentType = "image/jpeg";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            case "jpeg":
                                try
                                {
                                    // ".jpeg" and ".jpg" share the same content type and the same
                                    // path handling.
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(Regex.Replace(WebUtility.UrlDecode(req.Path), "^\\/+documents\\/+", "/")));
                                    response.ContentType = "image/jpeg";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            case "tif":
                                try
                                {
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(Regex.Replace(WebUtility.UrlDecode(req.Path), "^\\/+documents\\/+", "/")));
                                    response.ContentType = "image/tiff";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            case "ttf":
                                try
                                {
                                    // Font, SVG, audio and PDF paths are URL-decoded but keep any
                                    // /documents prefix. Fonts are sent as a generic binary
                                    // stream.
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(WebUtility.UrlDecode(req.Path)));
                                    response.ContentType = "application/octet-stream";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            case "svg":
                                try
                                {
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(WebUtility.UrlDecode(req.Path)));
                                    response.ContentType = "image/svg+xml";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            case "mp3":
                                try
                                {
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(WebUtility.UrlDecode(req.Path)));
                                    response.ContentType = "audio/mpeg";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            case "pdf":
                                try
                                {
                                    // For example "/documents/My%20Chart.pdf" is read from the web
                                    // folder's documents subfolder as "My Chart.pdf".
                                    response.ResponseBody = File.ReadAllBytes(resolveWebPath(WebUtility.UrlDecode(req.Path)));
                                    response.ContentType = "application/pdf";
                                }
                                catch
                                {
                                    badRequest = true;
                                }
                                break;
                            // Unknown extensions are not flagged as bad, so BuildResponse runs
                            // with no body or content type assigned by this method.
                            default:
                                break;
                        }
                    }
                    else
                    {
                        //request for api
                        if (req.Path.StartsWith("/api/"))
                        {
                            // Replace rewrites every "/api/" occurrence, not just the prefix, so
                            // "/api/pad" becomes "/pad". The querystring arrives separately in
                            // req.Querystring and never takes part in the route match.
                            string apiPath = req.Path.Replace("/api/", "/");
                            
                            // Set before the route is known. For an unknown route the 404 builder
                            // is used instead, so this content type only matters for matched
                            // routes.
                            response.ContentType = "application/json";
                            // Routes match by exact, case-sensitive string. A trailing slash or a
                            // different case falls to the default branch and returns 404.
                            switch (apiPath)
                            {
                                //get aircraft status
                                case "/aircraft/status":
                                    // Polled by the client. Every call advances the counter that
                                    // decides when the key check is repeated.
                                    response.ResponseBody = getPlaneStatus();
                                    break;
                                case "/aircraft/teleport":
                                    // Needs latitude, longitude and altitude in the querystring;
                                    // the handler returns an error body when the simulator refuses
                                    // the move.
                                    response.ResponseBody = teleportAircraft(req.Querystring);
                                    break;
                                case "/magvar":
                                    response.ResponseBody = getMagVar(req.Querystring);
                                    break;
                                case "/apikey/get":
                                    response.ResponseBody = getApiKey(req.Querystring);
                                    break;
                                case "/apikey/save":
                                    response.ResponseBody = saveKeys(req.Querystring);
                                    break;
                                //get status
                                case "/pad":
                                    response.ResponseBody = getPad();
                                    break;
                                case "/pad/map/mode/set":
                                    response.ResponseBody = setMapMode(req.Querystring);
                                    break;
                                //reset status
                                case "/pad/reset":
                                    response.ResponseBody = resetPad();
                                    break;
                                case "/airport/near":
                                    response.ResponseBody = getNearAirports(req.Querystring);
                                    break;
                                case "/airport/info":
                                    response.ResponseBody = getAirportInfo(req.Querystring);
                                    break;
                                case "/airport/search":
                                    response.ResponseBody = findAirports(req.Querystring);
                                    break;
                                case "/airport/taxiways":
                                    response.ResponseBody = getAirportTaxiways(req.Querystring);
                                    break;
                                case "/airport/parkings":
                                    response.ResponseBody = getAirportParkingSpots(req.Querystring);
                                    break;
                                case "/vor/near":
                                    response.ResponseBody = getNearVors(req.Querystring);
                                    break;
                                case "/ndb/near":
                                    response.ResponseBody = getNearNdbs(req.Querystring);
                                    break;
                                case "/intersection/info":
                                    response.ResponseBody = getIntersectionInfo(req.Querystring);
                                    break;
                                case "/poi/near":
                                    response.ResponseBody = getNearPois(req.Querystring);
                                    break;
                                //get weather
                                case "/weather":
                                    response.ResponseBody = getWeather();
                                    break;
                                //aviation weather center
                                case "/weather/awc/get":
                                    response.ResponseBody = getAwcWeather(req.Querystring);
                                    break;
                                case "/weather/awc/near":
                                    response.ResponseBody = getNearestAwcWeather();
                                    break;
                                //starts the background navdata import
                                case "/navdata/import":
                                    response.ResponseBody = importNavData();
                                    break;
                                //checks navdata import completion
                                case "/navdata/ready":
                                    response.ResponseBody = isNavDataImported();
                                    break;
                                //get the CurrentFlightplan from the calculator page
                                case "/flightplan/load":
                                    // Reads back the segments stored by /flightplan/save; returns
                                    // "[]" until that route has been called.
                                    response.ResponseBody = loadFlightPlan();
                                    break;
                                case "/flightplan/list":
                                    response.ResponseBody = listFpl();
                                    break;
                                case "/flightplan/file/open":
                                    response.ResponseBody = loadFpl(req.Querystring);
                                    break;
                                case "/flightplan/file/save":
                                    response.ResponseBody = saveFlightPlanToFile(req.Querystring);
                                    break;
                                //save the CurrentFlightplan from the calculator page
                                case "/flightplan/save":
                                    response.ResponseBody = saveFlightPlan(req.Querystring);
                                    break;
                                case "/flightplan/delete":
                                    response.ResponseBody = deleteFpl(req.Querystring);
                                    break;
                                case "/flightplan/send":
                                    // Uploads the current segments and returns the sharing
                                    // server's reply text unchanged.
                                    response.ResponseBody = sendFlightplanToServer();
                                    break;
                                case "/flightplan/import":
                                    response.ResponseBody = importFlightplan(req.Querystring);
                                    break;
                                case "/flightplan/segment/current/get":
                                    response.ResponseBody = getCurrentSegment();
                                    break;
                                case "/flightplan/segment/current/set":
                                    response.ResponseBody = setCurrentSegment(req.Querystring);
                                    break;
                                case "/document/download":
                                    // Returns immediately with a status; the download itself runs
                                    // on a task, and /document/download/ready reports its state.
                                    response.ResponseBody = downloadFile(req.Querystring);
                                    break;
                                case "/document/download/ready":
                                    response.ResponseBody = isDownloaded();
                                    break;
                                case "/document/folder/list":
                                    response.ResponseBody = listFolder(req.Querystring);
                                    break;
                                case "/document/image/list":
                                    response.ResponseBody = listImages(req.Querystring);
                                    break;
                                case "/document/delete":
                                    response.ResponseBody = deleteDoc(req.Querystring);
                                    break;
                                case "/notepad/save":
                                    response.ResponseBody = notepadSave(req.Querystring);
                                    break;
                                case "/notepad/load":
                                    response.ResponseBody = notepadLoad();
                                    break;
                                case "/pilot/book/load":
                                    response.ResponseBody = getPilotBook();
                                    break;
                                case "/pilot/log/get":
                                    response.ResponseBody = getFlightLog(req.Querystring);
                                    break;
                                case "/pilot/log/delete":
                                    response.ResponseBody = deleteFlightLog(req.Querystring);
                                    break;
                                case "/pilot/book/all":
                                    response.ResponseBody = getAllFlightLog();
                                    break;
                                case "/pilot/stats":
                                    response.ResponseBody = getCareerStats();
                                    break;
                                case "/bushtrip/load":
                                    response.ResponseBody = getBushTrips();
                                    break;
                                case "/bushtrip/get":
                                    response.ResponseBody = loadBushTrip(req.Querystring);
                                    break;
                                case "/bushtrip/open":
                                    response.ResponseBody = openBushtrip(req.Querystring);
                                    break;
                                case "/filter/load":
                                    response.ResponseBody = loadFilters();
                                    break;
                                case "/filter/save":
                                    response.ResponseBody = saveFilters(req.Querystring);
                                    break;
                                case "/setting/get":
                                    response.ResponseBody = getSettings();
                                    break;
                                case "/setting/visuals/get":
                                    response.ResponseBody = getVisualsSettings(req.Querystring);
                                    break;
                                case "/setting/shortcut/get":
                                    response.ResponseBody = getShortcut();
                                    break;
                                case "/setting/shortcut/set":
                                    response.ResponseBody = setShortcut(req.Querystring);
                                    break;
                                case "/setting/pdf/quality/get":
                                    response.ResponseBody = getPdfQuality();
                                    break;
                                case "/setting/pdf/quality/set":
                                    response.ResponseBody = setPdfQuality(req.Querystring);
                                    break;
                                case "/setting/display/contrast/set":
                                    response.ResponseBody = setContrast(req.Querystring);
                                    break;
                                case "/setting/display/gps/set":
                                    response.ResponseBody = setGpsIcon(req.Querystring);
                                    break;
                                case "/setting/map/mode/load":
                                    response.ResponseBody = getMapBackground();
                                    break;
                                case "/setting/map/mode/save":
                                    response.ResponseBody = saveMaps(req.Querystring);
                                    break;
                                case "/setting/speed/set":
                                    response.ResponseBody = saveSpeed(req.Querystring);
                                    break;
                                case "/setting/notification/time/set":
                                    response.ResponseBody = setNotificationTime(req.Querystring);
                                    break;
                                case "/setting/fontsize/set":
                                    response.ResponseBody = setFontSize(req.Querystring);
                                    break;
                                case "/setting/iconsize/set":
                                    response.ResponseBody = setIconSize(req.Querystring);
                                    break;
                                case "/setting/gpssize/set":
                                    response.ResponseBody = setGpsSize(req.Querystring);
                                    break;
                                case "/setting/airportsize/set":
                                    response.ResponseBody = setAirportSize(req.Querystring);
                                    break;
                                case "/setting/waypointssize/set":
                                    response.ResponseBody = setWaypointsSize(req.Querystring);
                                    break;
                                case "/setting/mapscale/set":
                                    response.ResponseBody = setMapScale(req.Querystring);
                                    break;
                                case "/setting/polylinewidth/set":
                                    response.ResponseBody = setPolylineWidth(req.Querystring);
                                    break;
                                case "/setting/fastswap/get":
                                    response.ResponseBody = getFastswap();
                                    break;
                                case "/setting/fastswap/set":
                                    response.ResponseBody = setFastswap(req.Querystring);
                                    break;
                                case "/setting/nf/autostart/set":
                                    response.ResponseBody = setNfAutostart(req.Querystring);
                                    break;
                                case "/setting/brightness/set":
                                    response.ResponseBody = setBrightness(req.Querystring);
                                    break;
                                case "/setting/weatherlayer/set":
                                    response.ResponseBody = setWeatherLayer(req.Querystring);
                                    break;
                                case "/setting/time/set":
                                    response.ResponseBody = setTimeZone(req.Querystring);
                                    break;
                                case "/clipboard/get":
                                    response.ResponseBody = getClipboard();
                                    break;
                                case "/logs/get":
                                    response.ResponseBody = getLogs(req.Querystring);
                                    break;
                                case "/logs/get/all":
                                    response.ResponseBody = getAllLogs();
                                    break;
                                case "/logs/clear":
                                    response.ResponseBody = clearLogs();
                                    break;
                                default:
                                    // Unknown /api/ routes become 404s rather than an empty JSON
                                    // body.
                                    badRequest = true;
                                    break;
                            }
                        }
                        else
                        {
                            // Extensionless paths outside /api/ are not served.
                            badRequest = true;
                        }
                    } 
                }
            }
            else
            {
                badRequest = true;
            }

            byte[] toReturn;

            // Handlers that return error JSON such as "busy" or "invalid" still go through
            // BuildResponse. Only unmatched routes, non-GET methods and failed file reads reach
            // the 404 builder.
            if (badRequest)
            {
                toReturn = response.Build404Response();
            }
            else
            {
                toReturn = response.BuildResponse();
            }
            return toReturn;

        }

        /// <summary>
        /// Resolve a request path to a full path inside the web folder
        /// </summary>
        /// <param name="relative"></param>
        /// <returns></returns>
        private string resolveWebPath(string relative)
        {
            // The base is normalised and forced to end with exactly one separator. Without that
            // trailing separator, a sibling folder such as "MSFSPad2" would pass the prefix test
            // that follows.
            string basePath = Path.GetFullPath(webFolderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath collapses "." and ".." segments. With the web folder at <dir>\MSFSPad,
            // the request "/css/../../x.txt" resolves to <dir>\x.txt.
            string fullPath = Path.GetFullPath(webFolderPath + relative);
            // Ordinal, case-insensitive comparison. A resolved path outside the base throws, and
            // the catch blocks in GetResponse turn that into a 404.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException();
            }
            return fullPath;
        }

        /// <summary>
        /// Teleport aircraft
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] teleportAircraft(string querystring)
        {
            // Each parameter is split on '='. latitude, longitude and altitude are required.
            // heading is optional and passed as null when absent. agl is true only for the exact
            // value "1".
            string[] tab = querystring.Split('&');
            double? lat = null;
            double? lon = null;
            double? alt = null;
            bool agl = false;
            double? heading = null;
            foreach (string param in tab)
            {
                string[] val = param.Split('=');
                if (val[0] == "latitude" && Regex.IsMatch(val[1], @"\d+(\.\d+)?"))
                {
                    // Parsed with the invariant culture, so "45.5" always reads as forty-five and
                    // a half whatever the machine's locale.
                    lat = Double.Parse(val[1], CultureInfo.InvariantCulture);
                }
                if (val[0] == "longitude" && Regex.IsMatch(val[1], @"\d+(\.\d+)?"))
                {
                    lon = Double.Parse(val[1], CultureInfo.InvariantCulture);
                }
                if (val[0] == "altitude" && Regex.IsMatch(val[1], @"\d+"))
                {
                    alt = Double.Parse(val[1], CultureInfo.InvariantCulture);
                }
                if (val[0] == "agl" && val[1] == "1")
                {
                    agl = true;
                }
                if (val[0] == "heading" && Regex.IsMatch(val[1], @"\d+"))
                {
                    heading = Double.Parse(val[1], CultureInfo.InvariantCulture);
                }
            }
            // If any of the three required values is missing, no teleport is attempted and "[]" is
            // returned, the same body as a successful teleport.
            if (lat != null && lon != null && alt != null)
            {
                // When TeleportAircraft returns false, the error code depends on the requested
                // altitude: exactly 0 gives "slewneeded", and any other altitude gives
                // "slewenabled".
                if (!_appController.TeleportAircraft(lat.Value, lon.Value, alt.Value, agl, heading))
                {
                    if(alt == 0)
                    {
                        return enc.GetBytes("{\"error\":\"slewneeded\"}");
                    }
                    else
                    {
                        return enc.GetBytes("{\"error\":\"slewenabled\"}");
                    }
                }
            }

            return enc.GetBytes("[]");
        }

        /// <summary>
        /// Save fast swap application
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setFastswap(string querystring)
        {
            // The fastswap value is a URL-encoded JSON array of Application objects. Each element
            // is saved on its own, and the reply is "[]" whether or not the parameter was present.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "fastswap")
                {
                    List<Core.Model.Application> list = JsonConvert.DeserializeObject<List<Core.Model.Application>>(WebUtility.UrlDecode(val[1]));
                    foreach (Core.Model.Application a in list)
                    {
                        a.Save();
                    }
                }
            }

            return enc.GetBytes("[]");
        }

        /// <summary>
        /// Set fast swap autostart
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setNfAutostart(string querystring)
        {
            // Only the exact values "0" and "1" are accepted. "1" enables autostart, "0" disables
            // it, and the settings are saved right after each change.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "start" && Regex.IsMatch(val[1], @"^[01]$"))
                {
                    _appController.Settings.NfAutostart = val[1] == "1";
                    _appController.Settings.Save();
                }
            }

            return enc.GetBytes("[]");
        }

        /// <summary>
        /// Get fast swap applications
        /// </summary>
        /// <returns></returns>
        private byte[] getFastswap()
        {
            // Serialises the list from Application.GetApplications, the same type that setFastswap
            // deserialises and saves.
            return enc.GetBytes(JsonConvert.SerializeObject(Core.Model.Application.GetApplications()));
        }

        /// <summary>
        /// Set notification time
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setNotificationTime(string querystring)
        {
            // Accepts non-negative digit strings only, and skips the update when Settings is null.
            // Int32.Parse throws an OverflowException for a digit string above 2147483647.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "time" &&  Regex.IsMatch(val[1], @"^\d+$") && _appController.Settings != null)
                {
                    _appController.Settings.NotificationTime = Int32.Parse(val[1]);
                    _appController.Settings.Save();
                }
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Set font size
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setFontSize(string querystring)
        {
            // size and client may come in any order. size starts at -1 as a "not supplied" marker,
            // so "size=0" is stored while a request without size saves nothing.
            string[] val = querystring.Split('&');
            EClient client = EClient.Panel;
            int size = -1;
            foreach (string param in val)
            {
                string[] tab = param.Split('=');
                if (tab[0] == "size" && Regex.IsMatch(tab[1], @"^\d+$"))
                {
                    size = Int32.Parse(tab[1]);
                }
                // client accepts one digit from 0 to 3, cast to EClient. Anything else keeps the
                // Panel default, so "client=7" quietly targets the Panel settings.
                if (tab[0] == "client" && Regex.IsMatch(tab[1], @"^[0123]$"))
                {
                    client = (EClient)Int32.Parse(tab[1]);
                }
            }

            if (size != -1)
            {
                // The VisualSetting for the chosen client is built, changed in one property and
                // saved. getVisualsSettings builds the same object to read the values back.
                VisualSetting vs = new VisualSetting(client);
                vs.FontSize = size;
                vs.Save();
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Set icon size
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setIconSize(string querystring)
        {
            // Parsed like setFontSize, but width uses 0 as its "not supplied" marker. "width=0" is
            // therefore ignored, and the stored icon width cannot be set to zero through this
            // route.
            string[] val = querystring.Split('&');
            int width = 0;
            EClient client = EClient.Panel;
            foreach (string param in val)
            {
                string[] tab = param.Split('=');
                if (tab[0] == "width" && Regex.IsMatch(tab[1], @"^\d+$"))
                {
                    width = Int32.Parse(tab[1]);
                }
                if (tab[0] == "client" && Regex.IsMatch(tab[1], @"^[0123]$"))
                {
                    client = (EClient)Int32.Parse(tab[1]);
                }
            }

            if (width != 0)
            {
                VisualSetting vs = new VisualSetting(client);
                vs.IconSizeWidth = width;
                vs.Save();
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Set gps size
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setGpsSize(string querystring)
        {
            // Same parsing and zero marker as setIconSize; the value goes to GpsIconWidth instead.
            string[] val = querystring.Split('&');
            int width = 0;
            EClient client = EClient.Panel;
            foreach (string param in val)
            {
                string[] tab = param.Split('=');
                if (tab[0] == "width" && Regex.IsMatch(tab[1], @"^\d+$"))
                {
                    width = Int32.Parse(tab[1]);
                }
                if (tab[0] == "client" && Regex.IsMatch(tab[1], @"^[0123]$"))
                {
                    client = (EClient)Int32.Parse(tab[1]);
                }
            }

            if (width != 0)
            {
                VisualSetting vs = new VisualSetting(client);
                vs.GpsIconWidth = width;
                vs.Save();
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Set airport marker size
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setAirportSize(string querystring)
        {
            // Same parsing and zero marker as setIconSize; the width is written to
            // AirportMarkerSize.
            string[] val = querystring.Split('&');
            int width = 0;
            EClient client = EClient.Panel;
            foreach (string param in val)
            {
                string[] tab = param.Split('=');
                if (tab[0] == "width" && Regex.IsMatch(tab[1], @"^\d+$"))
                {
                    width = Int32.Parse(tab[1]);
                }
                if (tab[0] == "client" && Regex.IsMatch(tab[1], @"^[0123]$"))
                {
                    client = (EClient)Int32.Parse(tab[1]);
                }
            }

            if (width != 0)
            {
                VisualSetting vs = new VisualSetting(client);
                vs.AirportMarkerSize = width;
                vs.Save();
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Set waypoints size
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setWaypointsSize(string querystring)
        {
            // Same parsing and zero marker as setIconSize; the width is written to
            // WaypointSizeWidth.
            string[] val = querystring.Split('&');
            int width = 0;
            EClient client = EClient.Panel;
            foreach (string param in val)
            {
                string[] tab = param.Split('=');
                if (tab[0] == "width" && Regex.IsMatch(tab[1], @"^\d+$"))
                {
                    width = Int32.Parse(tab[1]);
                }
                if (tab[0] == "client" && Regex.IsMatch(tab[1], @"^[0123]$"))
                {
                    client = (EClient)Int32.Parse(tab[1]);
                }
            }

            if (width != 0)
            {
                VisualSetting vs = new VisualSetting(client);
                vs.WaypointSizeWidth = width;
                vs.Save();
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Set map scale
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setMapScale(string querystring)
        {
            // The regex limits scale to one digit from 0 to 3. "scale=4" or "scale=10" leaves the
            // -1 marker, and nothing is saved.
            string[] val = querystring.Split('&');
            int scale = -1;
            EClient client = EClient.Panel;
            foreach (string param in val)
            {
                string[] tab = param.Split('=');
                if (tab[0] == "scale" && Regex.IsMatch(tab[1], @"^[0123]$"))
                {
                    scale = Int32.Parse(tab[1]);
                }
                if (tab[0] == "client" && Regex.IsMatch(tab[1], @"^[0123]$"))
                {
                    client = (EClient)Int32.Parse(tab[1]);
                }
            }

            if (scale != -1)
            {
                VisualSetting vs = new VisualSetting(client);
                vs.MapRatio = scale;
                vs.Save();
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Set polylinewidth
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setPolylineWidth(string querystring)
        {
            // Uses -1 as its marker, unlike the icon sizes, so a polyline width of 0 is stored.
            string[] val = querystring.Split('&');
            int width = -1;
            EClient client = EClient.Panel;
            foreach (string param in val)
            {
                string[] tab = param.Split('=');
                if (tab[0] == "width" && Regex.IsMatch(tab[1], @"^\d+$"))
                {
                    width = Int32.Parse(tab[1]);
                }
                if (tab[0] == "client" && Regex.IsMatch(tab[1], @"^[0123]$"))
                {
                    client = (EClient)Int32.Parse(tab[1]);
                }
            }

            if (width != -1)
            {
                VisualSetting vs = new VisualSetting(client);
                vs.PolylineWidth = width;
                vs.Save();
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Set brightness
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setBrightness(string querystring)
        {
            // The pattern allows exactly one digit, so brightness runs from 0 to 9. "10" is
            // rejected and the setting is left unchanged.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "brightness" && Regex.IsMatch(val[1], @"^\d$") && _appController.Settings != null)
                {
                    _appController.Settings.Brightness = Int32.Parse(val[1]);
                    _appController.Settings.Save();
                }
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Set weather layer
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setWeatherLayer(string querystring)
        {
            // "enable=1" turns the weather layer on and "enable=0" turns it off. Other values, or
            // a null Settings, change nothing.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "enable" && Regex.IsMatch(val[1], @"^[01]$") && _appController.Settings != null)
                {
                    _appController.Settings.WeatherLayer = val[1] == "1";
                    _appController.Settings.Save();
                }
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Set time zone
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setTimeZone(string querystring)
        {
            // The pattern accepts an optional leading minus sign followed by digits, so negative
            // offsets reach the range check.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "tz" && Regex.IsMatch(val[1], @"^-?\d+$"))
                {
                    int tz = Int32.Parse(val[1]);
                    // The strict bounds keep offsets from -11 to 14 inclusive. "tz=-12" and
                    // "tz=15" are parsed but not saved, and the reply is "{}" either way.
                    if (tz > -12 && tz < 15 && _appController.Settings != null)
                    {
                        _appController.Settings.TimeZone = tz;
                        _appController.Settings.Save();
                    }
                }
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Get API key
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] getApiKey(string querystring)
        {
            // Returns at the first provider parameter. Only "bing" yields a key, which is
            // concatenated into the JSON text; any other provider, or no provider at all, gives
            // "{}".
            string[] val = querystring.Split('&');
            foreach (string param in val)
            {
                string[] tab = param.Split('=');
                if (tab[0] == "provider")
                {
                    if (tab[1] == "bing")
                    {
                        return enc.GetBytes("{\"bing\":\"" + APIKeys.BingKey + "\"}");
                    }
                    return enc.GetBytes("{}");
                }
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Set gps icon
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setGpsIcon(string querystring)
        {
            // Only "red", "blue" and "orange" are stored and saved. Any other colour is ignored,
            // and the reply is "{}" in every case.
            string[] val = querystring.Split('&');
            foreach (string param in val)
            {
                string[] tab = param.Split('=');
                if (tab[0] == "color")
                {
                    if (tab[1] == "red" || tab[1] == "blue" || tab[1] == "orange")
                    {
                        _appController.Settings.GpsIcon = tab[1];
                        _appController.Settings.Save();
                    }
                }
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Get the real aircraft status
        /// </summary>
        /// <returns></returns>
        private byte[] getPlaneStatus()
        {
            // Builds the status JSON from the shared Aircraft object. The same object is read on
            // every poll, so the values follow whatever the rest of the program last wrote to it.
            string toReturn;

            Aircraft aircraft = _appController.Aircraft;

            // planeStatus runs only when index is 0. Its result is stored on the aircraft as 1 or
            // 0 and reported as "Msfs" until the next check 99 calls later.
            if (index == 0)
            {
                aircraft.Msfs = planeStatus()?1:0;
            }
            // Built by concatenation. lat and lon are rounded to 2 decimals (48.85661 becomes
            // 48.86) next to the unrounded reallat and reallon. Altitude and ground speed are
            // rounded to whole numbers and suffixed "ft" and "kt". Every value is sent as a
            // string, and the doubles use the current culture, unlike the invariant formatting in
            // getNearAirports.
            toReturn = "{\"lat\":\"" + Math.Round(aircraft.Location.Latitude,2) + "\",\"reallat\":\"" + aircraft.Location.Latitude + "\",\"lon\":\"" + Math.Round(aircraft.Location.Longitude, 2) + "\",\"reallon\":\"" + aircraft.Location.Longitude + "\",\"alt\":\"" + Math.Round(aircraft.Altitude) + "ft\",\"speed\":\"" + Math.Round(aircraft.GroundSpeed) + "kt\",\"heading\":\"" + aircraft.Heading + "\",\"trueheading\":\"" + aircraft.TrueHeading + "\",\"Msfs\":\"" + aircraft.Msfs + "\"}";
            // Wraps at 99, so index takes the values 0 to 98.
            index = (index + 1)%99;

            return enc.GetBytes(toReturn);
        }

        /// <summary>
        /// Check pro status
        /// </summary>
        /// <returns></returns>
        private bool planeStatus()
        {
            // Reads the stored email and key and compares the key with License.GetHash(email). An
            // empty email or key returns false at once. The aircraft is not involved;
            // getPlaneStatus stores the result in aircraft.Msfs.
            String email = Reg.ReadValue("email");
            String key = Reg.ReadValue("key");
            if (email == "" || key == "") return false;
            string hash = License.GetHash(email);
            // When the hash contains '|', either of its first two '|'-separated parts is accepted,
            // so a hash "a|b" accepts key "a" or key "b". Otherwise, or when neither part matches,
            // the whole hash must equal the key.
            if (hash.Contains('|'))
            {
                string[] tab = hash.Split('|');
                if (tab[0] == key || tab[1] == key)
                {
                    return true;
                }
            }
            if (key == hash)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get near airports
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] getNearAirports(string querystring)
        {
            // Every filter flag starts false and is set only by the exact text "true", so "hard=1"
            // or "hard=True" leaves it off. range defaults to 100.
            bool hard = false;
            bool ils = false;
            bool night = false;
            bool controlled = false;
            bool helipad = false;
            bool soft = false;
            bool weatherStation = false;

            // center starts at the aircraft position. lat and lng parameters replace either
            // coordinate on its own when they pass WebSec.IsDouble.
            Location center = new Location(_appController.Aircraft.Location.Latitude, _appController.Aircraft.Location.Longitude);
            int range = 100;
            string[] tab = querystring.Split('&');
            foreach (string param in tab)
            {
                string[] val = param.Split('=');
                if (val[0] == "lat" && WebSec.IsDouble(val[1]))
                {
                    center.Latitude = double.Parse(val[1], CultureInfo.InvariantCulture);
                }
                if (val[0] == "lng" && WebSec.IsDouble(val[1]))
                {
                    center.Longitude = double.Parse(val[1], CultureInfo.InvariantCulture);
                }
                if (val[0] == "hard" && val[1] == "true")
                {
                    hard = true;
                }
                if (val[0] == "ils" && val[1] == "true")
                {
                    ils = true;
                }
                if (val[0] == "range" && WebSec.IsInt(val[1]))
                {
                    range = Int32.Parse(val[1]);
                }
                if (val[0] == "weather" && val[1] == "true")
                {
                    weatherStation = true;
                }
                if (val[0] == "night" && val[1] == "true")
                {
                    night = true;
                }
                if (val[0] == "controlled" && val[1] == "true")
                {
                    controlled = true;
                }
                if (val[0] == "helipad" && val[1] == "true")
                {
                    helipad = true;
                }
                if (val[0] == "soft" && val[1] == "true")
                {
                    soft = true;
                }
            }

            string toReturn = "[";

            if (_appController.Aircraft != null)
            {
                // All filter flags and the range go to Airport.GetNearAirports in one call; the
                // filtering itself happens there.
                List<Core.Airport> airports = Core.Airport.GetNearAirports(center, range, hard, ils, weatherStation, night, controlled, helipad, soft);
                foreach (Core.Airport airport in airports)
                {
                    // Coordinates and magvar use the invariant culture, so decimals always use
                    // '.'. Each object ends with a comma that is trimmed below.
                    toReturn += "{\"lat\":\"" + airport.Location.Latitude.ToString(CultureInfo.InvariantCulture) +
                        "\",\"lon\":\"" + airport.Location.Longitude.ToString(CultureInfo.InvariantCulture) +
                        "\",\"name\":\"" + airport.Ident +
                        "\",\"magvar\":\"" + airport.MagVar.ToString(CultureInfo.InvariantCulture) +
                        "\",\"Category\":\"" + airport.Category + "" +
                        "\"},";
                }
            }
            // A length above 1 means at least one airport was appended. The trailing comma is cut,
            // so "[{...},{...}," becomes "[{...},{...}", while an empty result stays "[" and
            // becomes "[]".
            if (toReturn.Length > 1)
            {
                toReturn = toReturn.Remove(toReturn.Length - 1, 1);
            }
            toReturn += "]";

            return enc.GetBytes(toReturn);
        }

        /// <summary>
        /// Get near VORs
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] getNearVors(string querystring)
        {
            // Same center and range parsing as getNearAirports, but with a default range of 200
            // and no filters. The VOR list is serialised by Json.NET, and "{}" rather than "[]" is
            // returned when there is no aircraft.
            Location center = new Location(_appController.Aircraft.Location.Latitude, _appController.Aircraft.Location.Longitude);
            int range = 200;
            string[] tab = querystring.Split('&');
            foreach (string param in tab)
            {
                string[] val = param.Split('=');
                if (val[0] == "lat" && WebSec.IsDouble(val[1]))
                {
                    center.Latitude = double.Parse(val[1], CultureInfo.InvariantCulture);
                }
                if (val[0] == "lng" && WebSec.IsDouble(val[1]))
                {
                    center.Longitude = double.Parse(val[1], CultureInfo.InvariantCulture);
                }
                if (val[0] == "range" && WebSec.IsInt(val[1]))
                {
                    range = Int32.Parse(val[1]);
                }
            }

            if (_appController.Aircraft != null)
            {
                return enc.GetBytes(JsonConvert.SerializeObject(Core.Vor.GetNearVors(center, range)));
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Get near POIs
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] getNearPois(string querystring)
        {
            // Parsed like getNearVors, with the same default range of 200; the points of interest
            // come from Poi.LoadAllPois for that center and range.
            Location center = new Location(_appController.Aircraft.Location.Latitude, _appController.Aircraft.Location.Longitude);
            int range = 200;
            string[] tab = querystring.Split('&');
            foreach (string param in tab)
            {
                string[] val = param.Split('=');
                if (val[0] == "lat" && WebSec.IsDouble(val[1]))
                {
                    center.Latitude = double.Parse(val[1], CultureInfo.InvariantCulture);
                }
                if (val[0] == "lng" && WebSec.IsDouble(val[1]))
                {
                    center.Longitude = double.Parse(val[1], CultureInfo.InvariantCulture);
                }
                if (val[0] == "range" && WebSec.IsInt(val[1]))
                {
                    range = Int32.Parse(val[1]);
                }
            }

            if (_appController.Aircraft != null)
            {
                return enc.GetBytes(JsonConvert.SerializeObject(Core.Poi.LoadAllPois(center, range)));
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Get near NDbs
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] getNearNdbs(string querystring)
        {
            // Parsed like getNearVors; the result list comes from Ndb.GetNearNdbs.
            Location center = new Location(_appController.Aircraft.Location.Latitude, _appController.Aircraft.Location.Longitude);
            int range = 200;
            string[] tab = querystring.Split('&');
            foreach (string param in tab)
            {
                string[] val = param.Split('=');
                if (val[0] == "lat" && WebSec.IsDouble(val[1]))
                {
                    center.Latitude = double.Parse(val[1], CultureInfo.InvariantCulture);
                }
                if (val[0] == "lng" && WebSec.IsDouble(val[1]))
                {
                    center.Longitude = double.Parse(val[1], CultureInfo.InvariantCulture);
                }
                if (val[0] == "range" && WebSec.IsInt(val[1]))
                {
                    range = Int32.Parse(val[1]);
                }
            }

            if (_appController.Aircraft != null)
            {
                return enc.GetBytes(JsonConvert.SerializeObject(Core.Ndb.GetNearNdbs(center, range)));
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Get airport information
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] getAirportInfo(string querystring)
        {
            // Splits the whole querystring on '=' only, so it expects one "icao=XXXX" pair. With a
            // second parameter, tab[1] would hold "XXXX&..." and is handed to WebSec.IsAlphanum
            // with that extra text.
            string[] tab = querystring.Split('=');
            if (tab[0] == "icao" && WebSec.IsAlphanum(tab[1]))
            {
                Core.Airport airport = Core.Airport.GetAirport(tab[1]);
                // An unknown code gives "{}", the same reply as invalid input, so the client
                // cannot tell the two apart.
                if (airport == null) return enc.GetBytes("{}");

                return enc.GetBytes(JsonConvert.SerializeObject(airport));
            }
            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Get airport taxiways
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] getAirportTaxiways(string querystring)
        {
            // Same single-pair parsing as getAirportInfo. The taxiway list is serialised as an
            // array, while invalid input gives "{}".
            string[] tab = querystring.Split('=');
            if (tab[0] == "icao" && WebSec.IsAlphanum(tab[1]))
            {
                List<Taxiway> list = Taxiway.GetTaxiways(tab[1]);
                return enc.GetBytes(JsonConvert.SerializeObject(list));
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Get airport parking spots
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] getAirportParkingSpots(string querystring)
        {
            // Same single-pair parsing as getAirportInfo; returns the parking spots for the code,
            // or "{}" for invalid input.
            string[] tab = querystring.Split('=');
            if (tab[0] == "icao" && WebSec.IsAlphanum(tab[1]))
            {
                List<Parking> list = Parking.GetParkingSpots(tab[1]);
                return enc.GetBytes(JsonConvert.SerializeObject(list));
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Set map mode
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setMapMode(string querystring)
        {
            // Expects a single "mode=value" pair. The value is stored on the pad and passed to
            // Map.SetMapBackground without any check here, and the reply is always "ok".
            string[] tab = querystring.Split('=');
            if (tab[0] == "mode")
            {
                _appController.Pad.MapMode = tab[1];
                Map.SetMapBackground(tab[1]);
            }

            return enc.GetBytes("{\"status\":\"ok\"}");
        }

        /// <summary>
        /// Get status
        /// </summary>
        /// <returns></returns>
        private byte[] getPad()
        {
            // Serialises the whole pad object held by the controller, including the MapMode that
            // setMapMode writes.
            return enc.GetBytes(JsonConvert.SerializeObject(_appController.Pad));
        }

        /// <summary>
        /// Reset the pad
        /// </summary>
        /// <returns></returns>
        private byte[] resetPad()
        {
            // Delegates to the static MSFSPad.Reset and always answers "reset", whatever that call
            // does.
            MSFSPad.Reset();
            return enc.GetBytes("{\"status\":\"reset\"}");
        }

        /// <summary>
        /// Get weather
        /// </summary>
        /// <returns></returns>
        private byte[] getWeather()
        {
            string toReturn;
            // Until the controller holds weather data, clients get {"weather":"awaiting"} instead
            // of a serialised object and can poll again.
            if (_appController.Weather != null)
            {
                toReturn = JsonConvert.SerializeObject(_appController.Weather);
            }
            else
            {
                toReturn = "{\"weather\":\"awaiting\"}";
            }
            return enc.GetBytes(toReturn);
        }

        /// <summary>
        /// Save API keys
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] saveKeys(string querystring)
        {
            // Each recognised key is URL-decoded and trimmed before saving. bing and avwx are both
            // attempted even when one fails, and a single failure makes the whole reply "false".
            bool error = false;
            string[] val = querystring.Split('&');
            foreach (string param in val)
            {
                string[] tab = param.Split('=');
                if (tab[0] == "bing")
                {
                    if (!APIKeys.SaveBingKey(WebUtility.UrlDecode(tab[1]).Trim()))
                    {
                        error = true;
                    }
                }
                if (tab[0] == "avwx")
                {
                    if (!APIKeys.SaveAvwxKey(WebUtility.UrlDecode(tab[1]).Trim()))
                    {
                        error = true;
                    }
                }
            }
            if (error)
            {
                return enc.GetBytes("{\"success\":\"false\"}");
            }

            return enc.GetBytes("{\"success\":\"true\"}");
        }

        /// <summary>
        /// Import the navdata from the MSFS folder
        /// </summary>
        /// <returns></returns>
        private byte[] importNavData()
        {
            try
            {
                // Clears the existing navdata and the NavdataImported flag before the thread
                // starts. A /navdata/ready poll right after this call therefore reports not ready
                // rather than an earlier result.
                MSFSPad.ResetNavdata();
                _appController.Settings.NavdataImported = false;
                // The thread gets the Settings object as its start parameter. isNavDataImported
                // reads Settings.NavdataImported and NavdataProcess.Completion while the import
                // runs.
                Thread importThread = new Thread(NavdataProcess.ImportNavdata);
                importThread.Start(_appController.Settings);
                return enc.GetBytes("{\"running\":\"true\"}");
            }
            catch (Exception)
            {
                // Any exception while resetting or starting the thread is reported as "error"
                // instead of propagating to GetResponse.
                return enc.GetBytes("{\"running\":\"error\"}");
            }
        }

        /// <summary>
        /// Check if the navdata has finished to import
        /// </summary>
        /// <returns></returns>
        private byte[] isNavDataImported()
        {
            // Both replies carry the current NavdataProcess.Completion value; only the ready flag
            // depends on Settings.NavdataImported.
            if (!_appController.Settings.NavdataImported)
            {
                return enc.GetBytes("{\"ready\":\"false\", \"completion\":\"" + NavdataProcess.Completion + "\"}");
            }
            else
            {
                return enc.GetBytes("{\"ready\":\"true\", \"completion\":\"" + NavdataProcess.Completion + "\"}");
            }
        }

        /// <summary>
        /// Get aviation weather center weather
        /// </summary>
        /// <returns></returns>
        private byte[] getAwcWeather(string querystring)
        {
            // Starts from "{}", so a request without an icao parameter returns an empty object. If
            // icao appears more than once, the last occurrence decides the reply.
            string toReturn = "{}";

            string[] val = querystring.Split('&');
            foreach (string param in val)
            {
                string[] tab = param.Split('=');
                if (tab[0] == "icao")
                {
                    //check pro
                    if (rwa())
                    {
                        // When the rwa check passes, a result of exactly "{}" from GetAWCWeather
                        // means no station for that code and is mapped to "nostation". When the
                        // check fails, no lookup is made and "unavailable" is sent.
                        toReturn = Weather.GetAWCWeather(tab[1]);
                        if (toReturn == "{}")
                        {
                            toReturn = "{\"Weather\":\"nostation\"}";
                        }
                    }
                    else
                    {
                        toReturn = "{\"Weather\":\"unavailable\"}";
                    }
                }
            }

            return enc.GetBytes(toReturn);
        }

        /// <summary>
        /// Check pro status
        /// </summary>
        /// <returns></returns>
        private bool rwa()
        {
            // The same comparison as planeStatus: true when the stored key equals License.GetHash
            // of the stored email, or one of that hash's first two '|'-separated parts.
            String email = Reg.ReadValue("email");
            String key = Reg.ReadValue("key");
            if (email == "" || key == "") return false;
            string hash = License.GetHash(email);
            if (hash.Contains('|'))
            {
                string[] tab = hash.Split('|');
                if (tab[0] == key || tab[1] == key)
                {
                    return true;
                }
            }
            if (key == hash)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get nearest aviation weather center weather
        /// </summary>
        /// <returns></returns>
        private byte[] getNearestAwcWeather()
        {
            // The nearest-station lookup runs before the rwa check, so it is made even when its
            // result is then replaced by "unavailable".
            string toReturn = Weather.GetNearestStationWeather(_appController.Aircraft.Location);
            //check pro
            if (!rwa())
            {
                toReturn = "{\"Weather\":\"unavailable\"}";
            }
            return enc.GetBytes(toReturn);
        }

        /// <summary>
        /// Download file
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] downloadFile(string querystring)
        {
            // One download at a time. While WebDownloader.Downloading is set the reply is "busy",
            // and the querystring is not read.
            if (!WebDownloader.Downloading)
            {
                // Replies are decided in this order: "emptyname", "badname" or "badpath"
                // (whichever failing parameter comes first in the querystring), "invalid",
                // "exists", "notpdf", then "downloading".
                string url = "", name = "", folder = "";
                foreach (string param in querystring.Split('&'))
                {
                    string[] val = param.Split('=');
                    if (val[0] == "url")
                    {
                        url = WebUtility.UrlDecode(val[1]);
                    }
                    if (val[0] == "name")
                    {
                        name = WebUtility.UrlDecode(val[1]);
                        if (name == "")
                        {
                            return enc.GetBytes("{\"status\":\"emptyname\"}");
                        }
                        if (!WebSec.IsLfiSafe(name))
                        {
                            return enc.GetBytes("{\"status\":\"badname\"}");
                        }
                    }
                    if (val[0] == "path")
                    {
                        // A leading "/documents" is stripped so the folder is relative to the
                        // documents directory; "/documents/charts" becomes "/charts".
                        folder = Regex.Replace(WebUtility.UrlDecode(val[1]), "^\\/documents", "");
                        if (!WebSec.IsLfiSafe(folder))
                        {
                            return enc.GetBytes("{\"status\":\"badpath\"}");
                        }
                    }
                }

                // isValidLink does not read url; it runs the same stored-key comparison as
                // planeStatus, and a failed check gives "invalid".
                if (isValidLink(url))
                {
                    // Looks for a directory, not a file, named after the document inside the
                    // target folder. If one exists, the download is refused with "exists".
                    if (Directory.Exists(Program.GetDirectory() + "\\MSFSPad\\documents\\" + folder + "\\" + name))
                    {
                        return enc.GetBytes("{\"status\":\"exists\"}");
                    }
                    // The URL is lowercased before the suffix tests, so ".PDF" and "/Pdf" endings
                    // qualify. The single '|' evaluates both tests, which does not change the
                    // result.
                    if ((url.ToLower().EndsWith(".pdf")) | (url.ToLower().EndsWith("/pdf")))
                    {
                        // Every download is first written to the same temp.pdf path; name and
                        // folder go to WebDownloader.DownloadFile along with it.
                        string path = Program.GetDirectory() + "\\MSFSPad\\documents\\temp.pdf";
                        // The task is started and not awaited, so the HTTP reply goes out at once
                        // and the client polls /document/download/ready.
                        Task task = new Task(() =>
                        {
                            WebDownloader.DownloadFile(url, path, name, folder);
                        });
                        task.Start();
                        return enc.GetBytes("{\"status\":\"downloading\"}");
                    }
                    else
                    {
                        return enc.GetBytes("{\"status\":\"notpdf\"}");
                    }
                }

                return enc.GetBytes("{\"status\":\"invalid\"}");
            }
            return enc.GetBytes("{\"status\":\"busy\"}");
        }

        /// <summary>
        /// Check that the download is authorized 
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private bool isValidLink(string url)
        {
            // The url argument is not read. The result is the same stored-key comparison as
            // planeStatus.
            String email = Reg.ReadValue("email");
            String key = Reg.ReadValue("key");
            if (email == "" || key == "") return false;
            string hash = License.GetHash(email);
            if (hash.Contains('|'))
            {
                string[] tab = hash.Split('|');
                if (tab[0] == key || tab[1] == key)
                {
                    return true;
                }
            }
            if (key == hash)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Is downloaded
        /// </summary>
        /// <returns></returns>
        private byte[] isDownloaded()
        {
            // Downloading is checked first, so Corrupted is reported only when no download is
            // running. "false" covers both a finished download and one never started.
            if (WebDownloader.Downloading)
            {
                return enc.GetBytes("{\"downloading\":\"true\"}");
            }
            else if (WebDownloader.Corrupted)
            {
                return enc.GetBytes("{\"downloading\":\"corrupted\"}");
            }
            return enc.GetBytes("{\"downloading\":\"false\"}");
        }

        /// <summary>
        /// List folder
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] listFolder(string querystring)
        {
            // Uses the URL-decoded path parameter. A path rejected by WebSec.IsLfiSafe returns
            // "[]" immediately.
            string path = "";
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "path")
                {
                    path = WebUtility.UrlDecode(val[1]);
                    if (!WebSec.IsLfiSafe(path))
                    {
                        return enc.GetBytes("[]");
                    }
                }
            }

            string toReturn = "";
            // folderExists does not look at the path; it is the same stored-key comparison as
            // planeStatus. A failed check answers {"document":"empty"}.
            if (folderExists(path))
            {
                // A leading "/documents" is removed and the rest is appended to the documents
                // folder. Only subdirectories are listed; loose files in that folder are not
                // reported.
                string[] dir = Directory.GetDirectories(Program.GetDirectory() + "\\MSFSPad\\documents\\" + Regex.Replace(path, "^\\/documents", ""));
                toReturn = "[";
                //Directory list
                foreach (string d in dir)
                {
                    string dirType = "folder";
                    // A subdirectory with no subdirectories of its own but at least one file is
                    // typed "file". One that holds subfolders, or nothing at all, is "folder". For
                    // example, charts\A holding three images is a file, charts\Europe holding
                    // charts\Europe\B is a folder, and an empty directory is a folder.
                    if (Directory.GetDirectories(d).Length == 0 && Directory.GetFiles(d).Length != 0)
                    {
                        dirType = "file";
                    }

                    // Only the last segment of the directory path is returned; splitting on either
                    // slash kind handles both separators.
                    toReturn += "{\"name\":\"" + d.Split('\\', '/').Last() + "\",\"type\":\"" + dirType + "\"},";
                }
                // The trailing comma is removed only when at least one directory was appended, so
                // an empty folder yields "[]".
                if (dir.Length > 0)
                {
                    toReturn = toReturn.Remove(toReturn.Length - 1, 1);
                }
                toReturn += "]";
            }
            else
            {
                toReturn = "{\"document\":\"empty\"}";
            }

            return enc.GetBytes(toReturn);
        }

        /// <summary>
        /// The path argument is not used. Returns true when the stored key matches License.GetHash
        /// of the stored email, exactly as planeStatus does.
        /// </summary>
        private bool folderExists(string path)
        {
            String email = Reg.ReadValue("email");
            String key = Reg.ReadValue("key");
            if (email == "" || key == "") return false;
            string hash = License.GetHash(email);
            if (hash.Contains('|'))
            {
                string[] tab = hash.Split('|');
                if (tab[0] == key || tab[1] == key)
                {
                    return true;
                }
            }
            if (key == hash)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// List images
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] listImages(string querystring)
        {
            // Parses the path parameter as listFolder does; a path rejected by WebSec.IsLfiSafe
            // gives "[]".
            string path = "";
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "path")
                {
                    path = WebUtility.UrlDecode(val[1]);
                    if (!WebSec.IsLfiSafe(path))
                    {
                        return enc.GetBytes("[]");
                    }
                }
            }

            // When the key check passes, the image files of the requested folder are listed.
            // Otherwise the fixed demo chart folder is listed, so clients always receive an array.
            if (folderExists(path))
            {
                // Here a leading "/documents/" including its trailing slash is stripped for the
                // disk path, while the returned names prefix "/documents/" onto the path exactly
                // as received.
                string[] files = Directory.GetFiles(Program.GetDirectory() + "\\MSFSPad\\documents\\" + Regex.Replace(path, "^\\/documents\\/", ""));
                string toReturn = "[";
                //Directory list
                foreach (string file in files)
                {
                    if (file.EndsWith(".png") || file.EndsWith(".jpg") || file.EndsWith(".jpeg") || file.EndsWith(".bmp"))
                    {
                        toReturn += "{\"name\":\"/documents/" + path + "/" + file.Split('\\', '/').Last() + "\"},";
                    }
                }
                // EndsWith(",") shows whether any image was added, since non-image files add
                // nothing to the text.
                if (toReturn.EndsWith(","))
                {
                    toReturn = toReturn.Remove(toReturn.Length - 1, 1);
                }
                toReturn += "]";

                return enc.GetBytes(toReturn);
            }
            else
            {
                // The demo list accepts only .png and .jpg files and reports their names under
                // "/demo/chart/".
                string[] files = Directory.GetFiles(Program.GetDirectory() + "\\MSFSPad\\demo\\chart");
                string toReturn = "[";
                //Directory list
                foreach (string file in files)
                {
                    if (file.EndsWith(".png") || file.EndsWith(".jpg"))
                    {
                        toReturn += "{\"name\":\"/demo/chart/" + file.Split('\\', '/').Last() + "\"},";
                    }
                }
                if (toReturn.EndsWith(","))
                {
                    toReturn = toReturn.Remove(toReturn.Length - 1, 1);
                }
                toReturn += "]";

                return enc.GetBytes(toReturn);
            }

        }

        /// <summary>
        /// Delete a document
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] deleteDoc(string querystring)
        {
            // A leading "/documents/" (11 characters) is cut off, so "/documents/charts/A" becomes
            // "charts/A", before the IsLfiSafe check.
            string path = "";
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "path")
                {
                    path = WebUtility.UrlDecode(val[1]);
                    if (path.StartsWith("/documents/"))
                    {
                        path = path.Substring(11);
                    }
                    if (!WebSec.IsLfiSafe(path))
                    {
                        return enc.GetBytes("[]");
                    }
                }
            }

            // Only directories are deleted, recursively with their contents. A path that names a
            // file matches nothing, and the reply is "{}" in every case.
            if (!path.Contains("../"))
            {
                if (Directory.Exists(Program.GetDirectory() + "\\MSFSPad\\documents\\" + path))
                {
                    Directory.Delete(Program.GetDirectory() + "\\MSFSPad\\documents\\" + path, true);
                }
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Delete a Fpl
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] deleteFpl(string querystring)
        {
            // Deletes a single file by name inside Settings.FplFolder. An exception from the
            // delete is swallowed, so the client always receives "{}".
            string path = "";
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "path")
                {
                    path = WebUtility.UrlDecode(val[1]);
                    if (!WebSec.IsLfiSafe(path))
                    {
                        return enc.GetBytes("[]");
                    }
                }
            }

            if (!path.Contains("../"))
            {
                string folder = _appController.Settings.FplFolder;
                if (File.Exists(folder + "\\" + path))
                {
                    try
                    {
                        File.Delete(folder + "\\" + path);
                    }
                    catch { }
                }
            }

            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Save a flightplan from the calculator page
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] saveFlightPlan(string querystring)
        {
            // The fp value is a URL-encoded JSON array of Segment. It replaces
            // _appController.Segments as a whole, and loadFlightPlan, saveFlightPlanToFile and
            // sendFlightplanToServer later read that list.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "fp")
                {
                    _appController.Segments = JsonConvert.DeserializeObject<List<Segment>>(WebUtility.UrlDecode(val[1]));
                }
            }

            return enc.GetBytes("[]");
        }

        /// <summary>
        /// Get current segment
        /// </summary>
        /// <returns></returns>
        private byte[] getCurrentSegment()
        {
            // The integer is written unquoted, giving for example {"current":3}.
            return enc.GetBytes("{\"current\":" + _appController.CurrentSegment + "}");
        }

        /// <summary>
        /// Set current segment
        /// </summary>
        /// <returns></returns>
        private byte[] setCurrentSegment(string querystring)
        {
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                // Accepts digits only. The value is not compared with the number of stored
                // segments.
                if (val[0] == "segment" && Regex.IsMatch(val[1], @"^\d+$"))
                {
                    _appController.CurrentSegment = Int32.Parse(val[1]);
                }
            }
            return enc.GetBytes("[]");
        }

        /// <summary>
        /// Load latest calculated FPL (from maps)
        /// </summary>
        /// <returns></returns>
        private byte[] loadFlightPlan()
        {
            // Returns "[]" until saveFlightPlan has stored segments.
            if (_appController.Segments != null)
            {
                return enc.GetBytes(JsonConvert.SerializeObject(_appController.Segments));
            }
            else
            {
                return enc.GetBytes("[]");
            }
        }

        /// <summary>
        /// Save the shortcut for the application
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setShortcut(string querystring)
        {
            // Five shortcuts start from fixed defaults, each a modifier name plus a key code as
            // text, and each is overridden only by its own pair of parameters.
            string[] tab = querystring.Split('&');
            // Defaults: show none+86, swp none+87, swr lshift+87, fsl lctrl+65, fsr lctrl+69. All
            // five are saved together below, so a request that omits a shortcut's parameters
            // resets that shortcut to its default.
            Shortcut show = new Shortcut("none", "86"), swp = new Shortcut("none", "87"), swr = new Shortcut("lshift", "87"),
                fsl = new Shortcut("lctrl", "65"), fsr = new Shortcut("lctrl", "69");

            foreach (string param in tab)
            {
                string[] val = param.Split('=');

                if (val[0] == "shmodifier")
                {
                    // Modifiers are passed on without a check here, while key codes must pass
                    // WebSec.IsInt after URL decoding.
                    show.SetModifier(WebUtility.UrlDecode(val[1]));
                }
                if (val[0] == "shkeycode" && WebSec.IsInt(WebUtility.UrlDecode(val[1])))
                {
                    show.SetKeycode(WebUtility.UrlDecode(val[1]));
                }

                if (val[0] == "swpmodifier")
                {
                    swp.SetModifier(WebUtility.UrlDecode(val[1]));
                }
                if (val[0] == "swpkeycode" && WebSec.IsInt(WebUtility.UrlDecode(val[1])))
                {
                    swp.SetKeycode(WebUtility.UrlDecode(val[1]));
                }

                if (val[0] == "swrmodifier")
                {
                    swr.SetModifier(WebUtility.UrlDecode(val[1]));
                }
                if (val[0] == "swrkeycode" && WebSec.IsInt(WebUtility.UrlDecode(val[1])))
                {
                    swr.SetKeycode(WebUtility.UrlDecode(val[1]));
                }

                if (val[0] == "fslmodifier")
                {
                    fsl.SetModifier(WebUtility.UrlDecode(val[1]));
                }
                if (val[0] == "fslkeycode" && WebSec.IsInt(WebUtility.UrlDecode(val[1])))
                {
                    fsl.SetKeycode(WebUtility.UrlDecode(val[1]));
                }

                if (val[0] == "fsrmodifier")
                {
                    fsr.SetModifier(WebUtility.UrlDecode(val[1]));
                }
                if (val[0] == "fsrkeycode" && WebSec.IsInt(WebUtility.UrlDecode(val[1])))
                {
                    fsr.SetKeycode(WebUtility.UrlDecode(val[1]));
                }
            }

            // The reply mirrors the boolean returned by SaveShortcuts.
            if (Shortcut.SaveShortcuts(new Dictionary<string, Shortcut>() {
                { Shortcut.SHOWHIDE, show },
                { Shortcut.SWPLAY, swp },
                { Shortcut.SWRESET, swr },
                { Shortcut.FSLEFT, fsl },
                { Shortcut.FSRIGHT, fsr },
            }))
            {
                return enc.GetBytes("{\"success\":\"true\"}");
            }
            return enc.GetBytes("{\"success\":\"false\"}");

        }

        /// <summary>
        /// Get shortcut
        /// </summary>
        /// <returns></returns>
        private byte[] getShortcut()
        {
            // Returns the stored shortcut dictionary, keyed by the same Shortcut constants that
            // setShortcut saves under.
            Dictionary<string, Shortcut> shortcuts = Shortcut.GetShortcuts();
            return enc.GetBytes(JsonConvert.SerializeObject(shortcuts));
        }

        /// <summary>
        /// Save PDF quality
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setPdfQuality(string querystring)
        {
            // quality starts from the current WebDownloader.Quality; only 100, 200 and 300 are
            // accepted.
            string[] tab = querystring.Split('&');
            int quality = WebDownloader.Quality;
            foreach (string param in tab)
            {
                string[] val = param.Split('=');
                if (val[0] == "quality" && WebSec.IsInt(WebUtility.UrlDecode(val[1])))
                {
                    quality = Int32.Parse(WebUtility.UrlDecode(val[1]));
                    // An accepted value is saved to Settings and then copied to
                    // WebDownloader.Quality. Any other number hits the default branch, whose
                    // continue skips both, so "quality=150" changes nothing although the reply
                    // still says success.
                    switch (quality)
                    {
                        case 100:
                            _appController.Settings.PdfQuality = quality;
                            _appController.Settings.Save();
                            break;
                        case 200:
                            _appController.Settings.PdfQuality = quality;
                            _appController.Settings.Save();
                            break;
                        case 300:
                            _appController.Settings.PdfQuality = quality;
                            _appController.Settings.Save();
                            break;
                        default:
                            continue;
                    }
                    WebDownloader.Quality = quality;
                    continue;
                }
            }
            return enc.GetBytes("{\"success\":\"true\"}");
        }

        /// <summary>
        /// Save filters
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] saveFilters(string querystring)
        {
            // Starts from the stored filters and overwrites only the parameters that are present
            // and valid, so a partial request keeps every other value. Booleans must pass
            // WebSec.IsBool and are true only for the exact text "true".
            string[] tab = querystring.Split('&');
            Filters filter = Filters.GetFilters();

            foreach (string param in tab)
            {
                string[] val = param.Split('=');
                if (val[0] == "plane" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.Plane = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "airports" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.Airports = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "icao" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.Icao = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "hardRunway" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.HardRunways = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "ils" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.Ils = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "weatherStation" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.WeatherStation = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "nightLights" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.NightLight = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "airportRange" && WebSec.IsInt(WebUtility.UrlDecode(val[1])))
                {
                    filter.AirportRange = Int32.Parse(WebUtility.UrlDecode(val[1]));
                }
                if (val[0] == "vor" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.Vor = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "ndb" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.Ndb = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "navaidsRange" && WebSec.IsInt(WebUtility.UrlDecode(val[1])))
                {
                    filter.NavaidsRange = Int32.Parse(WebUtility.UrlDecode(val[1]));
                }
                if (val[0] == "poi" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.Poi = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "poisRange" && WebSec.IsInt(WebUtility.UrlDecode(val[1])))
                {
                    filter.PoisRange = Int32.Parse(WebUtility.UrlDecode(val[1]));
                }
                if (val[0] == "headings" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.Heading = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "aircraftInfo" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.AircraftInfo = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "controlled" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.Controlled = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "softRunway" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.SoftRunways = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "helipad" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    filter.Helipad = WebUtility.UrlDecode(val[1]) == "true";
                }
            }

            // Saved once, after all parameters are applied, even when none matched.
            filter.Save();

            return enc.GetBytes("{\"success\":\"true\"}");
        }

        /// <summary>
        /// Save maps
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] saveMaps(string querystring)
        {
            // Unlike saveFilters, this starts from a new Map rather than the stored values. A map
            // option missing from the request therefore takes whatever a new Map holds, not its
            // previous setting.
            string[] tab = querystring.Split('&');
            Map map = new Map();

            foreach (string param in tab)
            {
                string[] val = param.Split('=');

                if (val[0] == "aerial" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    map.Aerial = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "aerialLabel" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    map.AerialWithLabel = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "road" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    map.Road = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "relief" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    map.Relief = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "canvasL" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    map.CanvasLight = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "canvasD" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    map.CanvasDark = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "grayscale" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    map.Grayscale = WebUtility.UrlDecode(val[1]) == "true";
                }
                if (val[0] == "osm" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    map.OpenStreetMap = WebUtility.UrlDecode(val[1]) == "true";
                }
            }

            map.SaveMapFilters();

            return enc.GetBytes("{\"success\":\"true\"}");
        }

        /// <summary>
        /// Load map filters
        /// </summary>
        /// <returns></returns>
        private byte[] loadFilters()
        {
            // Returns the same Filters object that saveFilters loads and edits.
            return enc.GetBytes(JsonConvert.SerializeObject(Filters.GetFilters()));
        }

        /// <summary>
        /// Get PDF quality
        /// </summary>
        /// <returns></returns>
        private byte[] getPdfQuality()
        {
            // Reads the in-memory WebDownloader.Quality, which setPdfQuality updates together with
            // Settings.PdfQuality.
            return enc.GetBytes("{\"quality\":\"" + WebDownloader.Quality + "\"}");
        }

        /// <summary>
        /// Set contrast
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] setContrast(string querystring)
        {
            // contrast must pass WebSec.IsBool. HighContrast becomes true only for "true" and is
            // saved at once.
            string[] tab = querystring.Split('&');

            foreach (string param in tab)
            {
                string[] val = param.Split('=');
                if (val[0] == "contrast" && WebSec.IsBool(WebUtility.UrlDecode(val[1])))
                {
                    _appController.Settings.HighContrast = WebUtility.UrlDecode(val[1]) == "true";
                    _appController.Settings.Save();
                }
            }

            return enc.GetBytes("{\"success\":\"true\"}");
        }

        /// <summary>
        /// Return the magnetic variation for current location
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] getMagVar(string querystring)
        {
            // Defaults to the aircraft position, with lat and lng overriding either coordinate.
            // The resulting magvar is written with the current culture's number format.
            Location location = new Location(_appController.Aircraft.Location.Latitude, _appController.Aircraft.Location.Longitude);
            string[] tab = querystring.Split('&');
            foreach (string param in tab)
            {
                string[] val = param.Split('=');
                if (val[0] == "lat" && WebSec.IsDouble(val[1]))
                {
                    location.Latitude = double.Parse(val[1], CultureInfo.InvariantCulture);
                }
                if (val[0] == "lng" && WebSec.IsDouble(val[1]))
                {
                    location.Longitude = double.Parse(val[1], CultureInfo.InvariantCulture);
                }
            }

            double magvar = location.GetMagVar();
            return enc.GetBytes("{\"magvar\":\"" + magvar + "\"}");
        }

        /// <summary>
        /// Get intersection info
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        public byte[] getIntersectionInfo(string querystring)
        {
            // name and region must both be present and alphanumeric after URL decoding. Otherwise
            // the empty list is returned and serialises as "[]".
            string[] tab = querystring.Split('&');
            string name = null, region = null;
            List<VorToWp> intersection = new List<VorToWp>();
            foreach (string param in tab)
            {
                string[] val = param.Split('=');
                if (val[0] == "name" && WebSec.IsAlphanum(WebUtility.UrlDecode(val[1])))
                {
                    name = WebUtility.UrlDecode(val[1]);
                }
                if (val[0] == "region" && WebSec.IsAlphanum(WebUtility.UrlDecode(val[1])))
                {
                    region = WebUtility.UrlDecode(val[1]);
                }
            }
            if (name != null && region != null)
            {
                intersection = VorToWp.GetVorIntersection(name, region);
            }

            return enc.GetBytes(JsonConvert.SerializeObject(intersection));
        }

        /// <summary>
        /// Lists the flight plan file names in Settings.FplFolder; a null or empty folder gives
        /// "[]". Only ".pln" and ".PLN" endings match, so "trip.Pln" is left out, and names are
        /// returned without their folder.
        /// </summary>
        public byte[] listFpl()
        {
            string folder = _appController.Settings.FplFolder;
            List<string> list = new List<string>();
            if (folder != null && folder != "")
            {
                string[] fplFiles = Directory.GetFiles(folder);
                foreach (string fpl in fplFiles)
                {
                    if (fpl.EndsWith(".pln") || fpl.EndsWith(".PLN"))
                    {
                        list.Add(fpl.Split('\\', '/').Last());
                    }
                }
            }
            
            return enc.GetBytes(JsonConvert.SerializeObject(list));
        }

        /// <summary>
        /// The first path parameter, URL-decoded, goes to the Fpl constructor together with
        /// FplFolder. The converted plan is returned, or "[]" when no path is given.
        /// </summary>
        public byte[] loadFpl(string querystring)
        {
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "path")
                {
                    Fpl flightPlan = new Fpl(WebUtility.UrlDecode(val[1]), _appController.Settings.FplFolder);
                    return enc.GetBytes(JsonConvert.SerializeObject(flightPlan.ConvertToFpl()));
                }
            }

            return enc.GetBytes("[]");
        }

        /// <summary>
        /// Open a bushtrip
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        public byte[] openBushtrip(string querystring)
        {
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "id")
                {
                    // id is parsed with Int32.Parse. bushtripExists ignores the id and runs the
                    // stored-key comparison, and a failed check gives "unavailable".
                    if (bushtripExists(Int32.Parse(val[1])))
                    {
                        Leg l = new Leg(Int32.Parse(val[1]));
                        // Only a leg with a positive Id becomes the current leg and has its plan
                        // returned. Otherwise the loop continues, and without another id the reply
                        // is "[]".
                        if (l.Id > 0)
                        {
                            //set as current leg/fpl
                            _appController.CurrentLeg = l;
                            return enc.GetBytes(JsonConvert.SerializeObject(l.LoadFpl()));
                        }
                    }
                    else
                    {
                        return enc.GetBytes("{\"bushtrip\":\"unavailable\"}");
                    }
                }
            }
            return enc.GetBytes("[]");
        }

        /// <summary>
        /// Check that bushtrip exist
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool bushtripExists(int id)
        {
            // The id argument is not read. The result follows the same stored-key comparison as
            // planeStatus.
            String email = Reg.ReadValue("email");
            String key = Reg.ReadValue("key");
            if (email == "" || key == "") return false;
            string hash = License.GetHash(email);
            if (hash.Contains('|'))
            {
                string[] tab = hash.Split('|');
                if (tab[0] == key || tab[1] == key)
                {
                    return true;
                }
            }
            if (key == hash)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Find airports
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        public byte[] findAirports(string querystring)
        {
            // A missing or empty search gives an empty list. Otherwise the URL-decoded term has
            // each single quote doubled before Airport.SearchAirport, so "O'Hare" becomes
            // "O''Hare".
            List<Core.Airport> list = new List<Core.Airport>();
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "search" && val[1] != "")
                {
                    list = Core.Airport.SearchAirport(WebUtility.UrlDecode(val[1]).Replace("'", "''"));
                }
            }

            return enc.GetBytes(JsonConvert.SerializeObject(list));
        }

        /// <summary>
        /// Save flightplan to file
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        public byte[] saveFlightPlanToFile(string querystring)
        {
            // The name is URL-decoded and checked for emptiness and with WebSec.IsLfiSafe before
            // any write; these checks return "emtyName" or "badName".
            string name = "";
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "name")
                {
                    if (WebUtility.UrlDecode(val[1]) == "")
                    {
                        return enc.GetBytes("{\"status\":\"emtyName\"}");
                    }
                    if (!WebSec.IsLfiSafe(WebUtility.UrlDecode(val[1])))
                    {
                        return enc.GetBytes("{\"status\":\"badName\"}");
                    }

                    name = WebUtility.UrlDecode(val[1]);
                    // The suffix test ignores case, so "trip" becomes "trip.pln" while "TRIP.PLN"
                    // is kept as it is.
                    if (!Regex.IsMatch(name, @"(?i:\.pln$)"))
                    {
                        name += ".pln";
                    }
                        // Writes the current _appController.Segments into FplFolder. The reply is
                        // success even when no name parameter was given and nothing was written.
                        Fpl.SaveFplToFile(name, _appController.Segments, _appController.Settings.FplFolder);
                }
            }

            return enc.GetBytes("{\"success\":\"true\"}");
        }


        /// <summary>
        /// Send flightplan to the sharing server
        /// </summary>
        /// <returns></returns>
        public byte[] sendFlightplanToServer()
        {
            // A fresh GUID file name keeps concurrent uploads apart. The plan is written into the
            // program directory, posted with the stored email in the query, and deleted
            // afterwards.
            string guid = Guid.NewGuid().ToString() + ".pln";
            Fpl.SaveFplToFile(guid, _appController.Segments, Program.GetDirectory());
            try
            {
                // If the file was not created, the upload is skipped and the method reports
                // offline.
                if (File.Exists(Program.GetDirectory() + "\\" + guid))
                {
                    string result = "";

                    string fileName = Program.GetDirectory() + "\\" + guid;
                    using (WebClient webClient = new WebClient())
                    using (var stream = new MemoryStream(webClient.UploadFile("https://dalvivio.example/sharing/index.php?mail=" + Reg.ReadValue("email"), "POST", fileName)))
                    using (var reader = new StreamReader(stream))
                    {
                        result = reader.ReadToEnd();
                    }
                    Console.WriteLine(result);

                    if (File.Exists(Program.GetDirectory() + "\\" + guid))
                    {
                        File.Delete(Program.GetDirectory() + "\\" + guid);
                    }

                    // The server's reply text is passed to the client unchanged, so its format is
                    // whatever the sharing service returns.
                    return enc.GetBytes(result);
                }
            }
            catch (Exception)
            {
                // On any upload or read failure the temporary file is removed, and the offline
                // error is returned.
                if (File.Exists(Program.GetDirectory() + "\\" + guid))
                {
                    File.Delete(Program.GetDirectory() + "\\" + guid);
                }
            }

            return enc.GetBytes("{\"success\":\"false\", \"error\":\"offline\"}");
        }

        /// <summary>
        /// Import a shared flightplan from the sharing server
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        public byte[] importFlightplan(string querystring)
        {
            // code must consist of letters, digits or underscores. It is uppercased before the
            // request, so "ab12" and "AB12" fetch the same plan.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "code" && Regex.IsMatch(val[1], @"^[\d\w]+$"))
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://dalvivio.example/sharing/index.php?code=" + val[1].ToUpper());
                    try
                    {
                        using (WebResponse response = request.GetResponse())
                        {
                            using (var reader = new StreamReader(response.GetResponseStream()))
                            {
                                string dataReceived = reader.ReadToEnd();
                                // A reply starting with "<?xml" is parsed into an Fpl and
                                // converted, or reported as "corrupted" when Fpl flags an error.
                                // Any other text is returned verbatim.
                                if (dataReceived.StartsWith("<?xml"))
                                {
                                    Fpl flightPlan = new Fpl(dataReceived);
                                    if (!flightPlan.Error)
                                    {
                                        return enc.GetBytes(JsonConvert.SerializeObject(flightPlan.ConvertToFpl()));
                                    }
                                    return enc.GetBytes("{\"success\":\"false\",\"error\":\"corrupted\"}");
                                }
                                return enc.GetBytes(dataReceived);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Network and read failures produce a "connection" error whose details
                        // field carries the exception message.
                        return enc.GetBytes("{\"success\":\"false\",\"error\":\"connection\", \"details\":\"" + e.Message + "\"}");
                    }
                }
            }
            return enc.GetBytes("{}");
        }

        /// <summary>
        /// Save notepad
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        public byte[] notepadSave(string querystring)
        {
            // The URL-decoded content goes to Notepad.Write. The reply is success whether or not a
            // content parameter was sent.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "content")
                {
                    Core.Class.Model.Notepad.Write(WebUtility.UrlDecode(val[1]));
                }
            }

            return enc.GetBytes("{\"success\":\"true\"}");
        }

        /// <summary>
        /// Load notepad
        /// </summary>
        /// <returns></returns>
        public byte[] notepadLoad()
        {
            // Uri.EscapeUriString percent-encodes characters such as quotes, spaces and line
            // breaks. This keeps the concatenated JSON string intact, and the client must decode
            // it.
            return enc.GetBytes("{\"content\":\"" + Uri.EscapeUriString(Core.Class.Model.Notepad.Load()) + "\"}");
        }

        /// <summary>
        /// Get map background
        /// </summary>
        /// <returns></returns>
        public byte[] getMapBackground()
        {
            return enc.GetBytes(JsonConvert.SerializeObject(Map.GetMapBackground()));
        }

        /// <summary>
        /// Get pilot book
        /// </summary>
        /// <returns></returns>
        public byte[] getPilotBook()
        {
            // Uses GetAllPilotLogs, whereas getAllFlightLog calls GetAllPilotLogsWithTracks.
            return enc.GetBytes(JsonConvert.SerializeObject(PilotLog.GetAllPilotLogs()));
        }

        /// <summary>
        /// Get flight log
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        public byte[] getFlightLog(string querystring)
        {
            // The first id parameter is parsed with Int32.Parse without the digit check that
            // deleteFlightLog applies.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "id")
                {
                    return enc.GetBytes(JsonConvert.SerializeObject(PilotLog.GetPilotLog(Int32.Parse(val[1]))));
                }
            }

            return enc.GetBytes("[]");
        }

        /// <summary>
        /// Get all flight log
        /// </summary>
        /// <returns></returns>
        public byte[] getAllFlightLog()
        {
            return enc.GetBytes(JsonConvert.SerializeObject(PilotLog.GetAllPilotLogsWithTracks()));
        }

        /// <summary>
        /// Get career statistics
        /// </summary>
        /// <returns></returns>
        public byte[] getCareerStats()
        {
            // Three totals from PilotLog, each sent as a JSON string.
            return enc.GetBytes("{\"Flights\":\"" + PilotLog.GetTotalFlightNumber() + "\",\"Distance\":\"" + PilotLog.GetTotalFlightDistance() + "\",\"Time\":\"" + PilotLog.GetTotalFlightTime() + "\"}");
        }

        /// <summary>
        /// Get bushtrips
        /// </summary>
        /// <returns></returns>
        public byte[] getBushTrips()
        {
            return enc.GetBytes(JsonConvert.SerializeObject(Core.Class.Model.Bushtrip.GetBushtrips()));
        }

        /// <summary>
        /// Load bushtrips
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        public byte[] loadBushTrip(string querystring)
        {
            // Returns the legs for the first id parameter. There is no key check here, unlike
            // openBushtrip.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "id")
                {
                    return enc.GetBytes(JsonConvert.SerializeObject(Leg.GetBushTripLegs(Int32.Parse(val[1]))));
                }
            }

            return enc.GetBytes("[]");
        }

        /// <summary>
        /// Get settings
        /// </summary>
        /// <returns></returns>
        public byte[] getSettings()
        {
            // Serialises the whole settings object that the setting handlers above modify and
            // save.
            return enc.GetBytes(JsonConvert.SerializeObject(_appController.Settings));
        }

        /// <summary>
        /// Get visuals settings
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        public byte[] getVisualsSettings(string querystring)
        {
            // client defaults to Panel. The VisualSetting returned is the one the size and scale
            // setters save for the same client.
            string[] tab = querystring.Split('&');
            EClient client = EClient.Panel;
            foreach (string param in tab)
            {
                string[] val = param.Split('=');
                if (val[0] == "client" && Regex.IsMatch(val[1], @"^[0123]$"))
                {
                    client = (EClient)Int32.Parse(val[1]);
                }
            }

            VisualSetting vs = new VisualSetting(client);
            return enc.GetBytes(JsonConvert.SerializeObject(vs));
        }

        /// <summary>
        /// Save speed
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        public byte[] saveSpeed(string querystring)
        {
            // Digits only; the speed is saved at once, and the reply is "[]" either way.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "speed")
                {
                    string s = val[1];
                    if (Regex.IsMatch(s, @"^\d+$"))
                    {
                        _appController.Settings.Speed = Int32.Parse(s);
                        _appController.Settings.Save();
                    }
                }
            }

            return enc.GetBytes("[]");
        }

        /// <summary>
        /// Get clippboard content
        /// </summary>
        /// <returns></returns>
        public byte[] getClipboard()
        {
            // GetText is called before serialising, so the JSON carries whatever ClipboardAsync
            // holds once that call returns.
            ClipboardAsync clipboard = new ClipboardAsync();
            clipboard.GetText();
            return enc.GetBytes(JsonConvert.SerializeObject(clipboard));
        }

        /// <summary>
        /// Delete flight log
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] deleteFlightLog(string querystring)
        {
            // Each id made only of digits deletes that log, so repeated id parameters delete
            // several logs in one request.
            foreach (string param in querystring.Split('&'))
            {
                string[] val = param.Split('=');
                if (val[0] == "id")
                {
                    string s = val[1];
                    if (Regex.IsMatch(s, @"^\d+$"))
                    {
                        PilotLog.DeleteFlightLog(Int32.Parse(s));
                    }
                }
            }

            return enc.GetBytes("[]");
        }

        /// <summary>
        /// Clear Logs
        /// </summary>
        /// <returns></returns>
        private byte[] clearLogs()
        {
            // Always answers "done" after Log.ClearLogs.
            Log.ClearLogs();
            return enc.GetBytes("{\"status\":\"done\"}");
        }

        /// <summary>
        /// Get log after timestamp
        /// </summary>
        /// <param name="querystring"></param>
        /// <returns></returns>
        private byte[] getLogs(string querystring)
        {
            // Returns logs for one source after the start stamp. Without a numeric start the reply
            // is "[]".
            string[] tab = querystring.Split('&');
            string stamp = "";
            EClient client = EClient.Panel;
            foreach (string param in tab)
            {
                string[] val = param.Split('=');
                if (val[0] == "start" && Regex.Match(val[1], @"^\d+$").Success)
                {
                    stamp = val[1];
                }
                if (val[0] == "source")
                {
                    // Source names map to clients: "Browser" to Browser, "Instrument" to MSFS, and
                    // anything else to Program. With no source parameter, the Panel default is
                    // used.
                    switch (val[1])
                    {
                        case "Browser":
                            client = Core.Enum.EClient.Browser;
                            break;
                        case "Instrument":
                            client = Core.Enum.EClient.MSFS;
                            break;
                        default:
                            client = Core.Enum.EClient.Program;
                            break;
                    }
                }
            }
            if (stamp != "")
            {
                // The stamp is parsed as Int64, so values beyond the Int32 range are accepted.
                return enc.GetBytes(JsonConvert.SerializeObject(Log.GetLogs(Int64.Parse(stamp), client)));
            }
            return enc.GetBytes("[]");
        }

        /// <summary>
        /// Get all logs
        /// </summary>
        /// <returns></returns>
        private byte[] getAllLogs()
        {
            // Returns every log, regardless of source or time.
            return enc.GetBytes(JsonConvert.SerializeObject(Log.GetAllLogs()));
        }
    }
}
