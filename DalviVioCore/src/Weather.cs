/*
 * Holds simulator weather values copied from SimConnect data and builds JSON strings from the
 * aviationweather.gov data API. GetAWCWeather fetches the XML METAR for one station and assembles
 * a JSON object of string-valued fields by concatenation. GetNearestStationWeather lists the
 * stations inside a box around a location, picks the closest one under 1000 NM, calls
 * GetAWCWeather for it, and appends distance, coordinates, ident and heading. Network and parse
 * errors are swallowed in both methods, so callers get "{}" or a partial object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Mime;
using System.Text.RegularExpressions;
using System.Xml;

namespace DalviVio.Core
{
    public class Weather
    {
        public double WindVelocity { get; set; }
        public double WindDirection { get; set; }
        public double Pressure { get; set; }
        public double Temperature { get; set; }
        public double Visibility { get; set; }

        /// <summary>
        /// An empty ident returns "{}" without making a request.
        /// </summary>
        public static string GetAWCWeather(String ICAO)
        {
            if (ICAO == "")
            {
                return "{}";
            }
            // Each field is appended with a trailing comma that is trimmed before the closing
            // brace. If no field is added, the result is "{}".
            var json = "{";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://aviationweather.gov/api/data/metar?format=xml&ids=" + ICAO);
            try
            {
                using (var Response = req.GetResponse())
                {
                    using (var PageStream = new StreamReader(Response.GetResponseStream()))
                    {
                        string strResult = PageStream.ReadToEnd();
                        XmlDocument doc = new XmlDocument();
                        // With a null resolver, no external resources referenced by the response
                        // are fetched while it loads.
                        doc.XmlResolver = null;
                        doc.LoadXml(strResult);
                        // Zero results leaves json as "{". A missing data node throws, which the
                        // catch below absorbs with the same result.
                        if (int.Parse(doc.SelectSingleNode("/response/data").Attributes["num_results"].Value) > 0)
                        {
                            string raw = doc.SelectSingleNode("/response/data/METAR/raw_text").InnerText;
                            json += "\"raw\":\"" + raw + "\",";
                            XmlNode hgNode = doc.SelectSingleNode("/response/data/METAR/altim_in_hg");
                            if (hgNode != null)
                            {
                                string hg = hgNode.InnerText;
                                // Invariant culture makes "29.92" parse and print with a dot
                                // regardless of the machine's locale.
                                json += "\"hg\":\"" + Math.Round(double.Parse(hg, System.Globalization.CultureInfo.InvariantCulture), 2).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\",";
                                // Converts inches of mercury to hectopascals: 29.92 × 33.8639 ≈
                                // 1013.2, which rounds to "1013".
                                json += "\"hpa\":\"" + Math.Round(double.Parse(hg, System.Globalization.CultureInfo.InvariantCulture) * 33.863886666667, 0).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\",";
                            }
                            string time = doc.SelectSingleNode("/response/data/METAR/observation_time").InnerText;
                            json += "\"time\":\"" + time + "\",";
                            string windDir = "VRB";
                            if (doc.SelectSingleNode("/response/data/METAR/wind_dir_degrees") != null)
                            {
                                windDir = doc.SelectSingleNode("/response/data/METAR/wind_dir_degrees").InnerText;
                            }
                            // A raw report containing a token like " VRB05" forces VRB even when a
                            // degree value was supplied. A missing degree node also leaves VRB.
                            if (Regex.IsMatch(raw, @"\sVRB\d+"))
                            {
                                windDir = "VRB";
                            }
                            json += "\"windDir\":\"" + windDir + "\",";
                            string windSpeed = "NA";
                            if (doc.SelectSingleNode("/response/data/METAR/wind_speed_kt") != null)
                            {
                                windSpeed = doc.SelectSingleNode("/response/data/METAR/wind_speed_kt").InnerText;
                            }
                            json += "\"windSpeed\":\"" + windSpeed + "\",";
                            // temp_c and dewpoint_c are required. If either node is missing, the
                            // exception ends parsing and the fields already added are kept.
                            string temp = doc.SelectSingleNode("/response/data/METAR/temp_c").InnerText;
                            json += "\"temp\":\"" + temp + "\",";
                            string dew = doc.SelectSingleNode("/response/data/METAR/dewpoint_c").InnerText;
                            json += "\"dew\":\"" + dew + "\",";
                            if (doc.SelectSingleNode("/response/data/METAR/visibility_statute_mi") != null)
                            {
                                string visibility = doc.SelectSingleNode("/response/data/METAR/visibility_statute_mi").InnerText;
                                json += "\"visibility\":\"" + visibility + "\",";
                            }
                            string clouds = "[";
                            // Only layers with both a cover and a base are kept. Two layers become
                            // [{"type":"FEW","altitude":"3000"},{"type":"BKN","altitude":"8000"}].
                            // A layer without a base is dropped.
                            foreach(XmlNode cloud in doc.SelectNodes("/response/data/METAR/sky_condition"))
                            {
                                var cloud_element = cloud as XmlElement;
                                if(cloud_element != null)
                                {
                                    if (cloud_element.HasAttribute("cloud_base_ft_agl") && cloud_element.HasAttribute("sky_cover"))
                                    {
                                        clouds += "{\"type\":\"" + cloud.Attributes["sky_cover"].Value + "\",\"altitude\":\"" + cloud.Attributes["cloud_base_ft_agl"].Value + "\"},";
                                    }
                                }
                            }
                            if (clouds.Length > 1)
                            {
                                clouds = clouds.Remove(clouds.Length - 1, 1);
                            }
                            clouds += "]";
                            json += "\"clouds\":" + clouds + ",";
                        }
                    }
                }
            }
            catch { }
            // A length above 1 means at least one field with its trailing comma was added, even if
            // an exception stopped parsing partway.
            if (json.Length > 1)
            {
                json = json.Remove(json.Length - 1, 1);
            }
            json += "}";
            return json;
        }

        public void Update(Data.SimconnectData scData)
        {
            this.WindVelocity = scData.WindVelocity;
            this.WindDirection = scData.WindDirection;
            // Pressure takes the simulator's sea-level pressure.
            this.Pressure = scData.SeaLevelPressure;
            this.Temperature = scData.Temperature;
            this.Visibility = scData.Visibility;
        }

        public static String GetNearestStationWeather(Location location)
        {
            // Stations 1000 NM or farther are never chosen. If the box holds no station, icao
            // stays "" and the method returns "{}".
            double nearestDistance = 1000D;
            string icao = "";
            double nearestLat = 0D;
            double nearestLon = 0D;
            var box = BoundingBox.GetBoundingBox(location, 50);
            // The bbox parameter is minLat,minLon,maxLat,maxLon with URL-encoded commas and
            // invariant decimal points.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://aviationweather.gov/api/data/stationinfo?bbox=" +
                box.MinPoint.Latitude.ToString(CultureInfo.InvariantCulture) 
                + "%2C" + box.MinPoint.Longitude.ToString(CultureInfo.InvariantCulture) + "%2C" + box.MaxPoint.Latitude.ToString(CultureInfo.InvariantCulture) 
                + "%2C" + box.MaxPoint.Longitude.ToString(CultureInfo.InvariantCulture) + "&format=xml");
            try
            {
                using (var Response = req.GetResponse())
                {
                    using (var PageStream = new StreamReader(Response.GetResponseStream()))
                    {
                        string strResult = PageStream.ReadToEnd();
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(strResult);
                        foreach (XmlNode station in doc.SelectNodes("/response/data/Station"))
                        {
                            double lat = Double.Parse(station.SelectSingleNode("./latitude").InnerText, CultureInfo.InvariantCulture);
                            double lon = Double.Parse(station.SelectSingleNode("./longitude").InnerText, CultureInfo.InvariantCulture);
                            var stationIcao = station.SelectSingleNode("./station_id").InnerText;
                            double distance = Geolocation.GetDistanceInNM(lat, lon, location.Latitude, location.Longitude);
                            // The comparison is strict, so on equal distances the first station
                            // listed wins.
                            if (distance < nearestDistance)
                            {
                                nearestLat = lat;
                                nearestLon = lon;
                                nearestDistance = distance;
                                icao = stationIcao;
                            }
                        }
                    }
                }
            }
            catch { }
            // An error partway through the station loop still leaves the nearest station found so
            // far in icao, so it is used here.
            var json = "{}";
            if (icao != "")
            {
                json = GetAWCWeather(icao);
                // A length above 2 means GetAWCWeather returned real fields. Its closing brace is
                // removed and extra fields are appended, so a distance of 12.4 NM adds
                // "miles":"12".
                if (json.Length > 2)
                {
                    json = json.Remove(json.Length - 1, 1);
                    json += ",\"miles\":\"" + Math.Round(nearestDistance, 0).ToString(CultureInfo.InvariantCulture) + "\",";
                    json += "\"latitude\":\"" + nearestLat.ToString(CultureInfo.InvariantCulture) + "\",";
                    json += "\"longitude\":\"" + nearestLon.ToString(CultureInfo.InvariantCulture) + "\",";
                    json += "\"icao\":\"" + icao + "\",";
                    // The heading runs from the given location to the station and uses the given
                    // location's magnetic variation.
                    json += "\"heading\":\"" + Geolocation.GetTrueHeading(location, new Location(nearestLat, nearestLon), location.GetMagVar()).ToString(CultureInfo.InvariantCulture) + "\"}";
                }
            }
            return json;
        }
    }
}
