/*
 * Reads flight plan XML into AtcWaypoint records and writes segment lists back out as the same
 * kind of XML. Both constructors load the XML with external resolution disabled and hand it to
 * load, setting Error rather than throwing when the XML is malformed. The file constructor does
 * nothing for other extensions or a missing file, leaving Error false and the list empty.
 * ConvertToFpl turns the parsed records into Waypoint objects in file order. SaveFplToFile is
 * static: it chains segments into one waypoint sequence and builds a SimBase.Document tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;

namespace DalviVio.Core
{
    public class Fpl
    {
        /// <summary>
        /// Filled only by load, in document order, and holds only the accepted waypoint types.
        /// </summary>
        private List<AtcWaypoint> atcWaypoints = new List<AtcWaypoint>();
        public bool Error { get; set; } = false;
        
        public Fpl(string fileName, string path)
        {
            // Only the exact suffixes ".pln" and ".PLN" match, so a name such as "a.Pln" is
            // skipped.
            if (fileName.EndsWith(".pln") || fileName.EndsWith(".PLN"))
            {
                if (File.Exists(path + "\\" + fileName))
                {
                    XmlDataDocument xmldoc = new XmlDataDocument();
                    // With no resolver, external entities and DTDs referenced by the file are not
                    // fetched.
                    xmldoc.XmlResolver = null;
                    using (FileStream fs = new FileStream(path + "\\" + fileName, FileMode.Open, FileAccess.Read))
                    {
                        // Only XmlException is caught; I/O and other exceptions propagate to the
                        // caller.
                        try
                        {
                            xmldoc.Load(fs);
                            load(xmldoc);
                        }
                        catch (XmlException)
                        {
                            Error = true;
                        }
                    }
                }
            }
        }

        public Fpl(string xmlContent)
        {
            XmlDataDocument xmldoc = new XmlDataDocument();
            xmldoc.XmlResolver = null;
            try
            {
                xmldoc.LoadXml(xmlContent);
                load(xmldoc);
            }
            catch (XmlException)
            {
                Error = true;
            }
        }

        private void load(XmlDataDocument xmldoc)
        {
            // Matches ATCWaypoint elements at any depth, in document order.
            XmlNodeList atcWaypointNodes = xmldoc.GetElementsByTagName("ATCWaypoint");
            for (int i = 0; i < atcWaypointNodes.Count; i++)
            {
                AtcWaypoint atcWaypoint = new AtcWaypoint();

                XmlNode xmlWpt = atcWaypointNodes[i];
                XmlAttribute id = xmlWpt.Attributes["id"];
                if (id != null)
                {
                    atcWaypoint.Id = id.Value;
                }
                // If a child element appears more than once, the last one read wins.
                foreach (XmlNode node in xmlWpt.ChildNodes)
                {
                    if (node.Name == "ATCWaypointType")
                    {
                        atcWaypoint.Type = node.InnerText;
                    }
                    if (node.Name == "WorldPosition")
                    {
                        // Parsing of the WorldPosition text is left to Location's string
                        // constructor.
                        atcWaypoint.Loc = new Location(node.InnerText);
                    }
                    if (node.Name == "ICAO")
                    {
                        foreach (XmlNode icaoNode in node.ChildNodes)
                        {
                            if (icaoNode.Name == "ICAORegion")
                            {
                                atcWaypoint.Region = icaoNode.InnerText;
                            }
                            if (icaoNode.Name == "ICAOIdent")
                            {
                                atcWaypoint.Ident = icaoNode.InnerText;
                            }
                        }
                    }
                }
                // The type match is case-sensitive. Any other type, or a missing ATCWaypointType,
                // drops the waypoint.
                if (atcWaypoint.Type == "Airport" || atcWaypoint.Type == "Custom" || atcWaypoint.Type == "User" || atcWaypoint.Type == "Intersection" || atcWaypoint.Type == "NDB" || atcWaypoint.Type == "VOR" || atcWaypoint.Type == "Poi")
                {
                    // Airport and User waypoints without ICAOIdent fall back to the id attribute;
                    // other types may keep a null Ident.
                    if (atcWaypoint.Type == "Airport" && atcWaypoint.Ident == null)
                    {
                        atcWaypoint.Ident = atcWaypoint.Id;
                    }
                    if (atcWaypoint.Type == "User" && atcWaypoint.Ident == null)
                    {
                        atcWaypoint.Ident = atcWaypoint.Id;
                    }
                    atcWaypoints.Add(atcWaypoint);
                }
            }
        }

        public List<Waypoint> ConvertToFpl()
        {
            Dictionary<int, Waypoint> waypointsByIndex = new Dictionary<int, Waypoint>();
            // Waypoints are built in parallel, and the Dictionary is locked because it cannot take
            // concurrent Adds. Keys are the source indexes, so order can be restored afterwards.
            Parallel.For(0, atcWaypoints.Count,
                                  i =>
                                  {
                                      Waypoint waypoint = new Waypoint(atcWaypoints[i]);
                                      lock (waypointsByIndex)
                                      {
                                          waypointsByIndex.Add(i, waypoint);
                                      }
                                  });
            // Each index is added exactly once, so the count equals atcWaypoints.Count. If indexes
            // 2, 0 and 1 finish in that order, arr is still [0, 1, 2].
            Waypoint[] arr = new Waypoint[waypointsByIndex.Count];
            foreach (KeyValuePair<int, Waypoint> item in waypointsByIndex)
            {
                arr[item.Key] = item.Value;
            }
            return arr.ToList();
        }

        public static void SaveFplToFile(string fileName, List<Segment> segments, string path)
        {
            List<Waypoint> waypoints = new List<Waypoint>();
            // Segments are chained: the first adds its Departure and Arrival, later ones add only
            // their Arrival. For example, A→B and B→C give A, B, C.
            for (int i = 0; i < segments.Count; i++)
            {
                if (i == 0)
                {
                    waypoints.Add(segments[i].Departure);
                    waypoints.Add(segments[i].Arrival);
                    continue;
                }
                waypoints.Add(segments[i].Arrival);
            }

            // An empty segments list writes no file; otherwise there are at least two waypoints.
            if (waypoints.Count > 0)
            {
                Waypoint departure = waypoints[0];
                Waypoint arrival = waypoints.Last();

                XmlDocument doc = new XmlDocument();
                XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                XmlElement element = doc.DocumentElement;
                // DocumentElement is still null here, so InsertBefore appends the declaration as
                // the first node.
                doc.InsertBefore(declaration, element);

                XmlElement simBaseDocument = doc.CreateElement("SimBase.Document");
                simBaseDocument.SetAttribute("Type", "AceXML");
                simBaseDocument.SetAttribute("version", "1,0");
                doc.AppendChild(simBaseDocument);

                XmlElement descNode = doc.CreateElement("Descr");
                descNode.InnerText = "AceXML Document";
                simBaseDocument.AppendChild(descNode);

                XmlElement flightplan = doc.CreateElement("FlightPlan.FlightPlan");
                XmlElement titleNode = doc.CreateElement("Title");
                titleNode.InnerText = departure.GetFplStyleDescription(false, false) + " to " + arrival.GetFplStyleDescription(false,false);
                flightplan.AppendChild(titleNode);
                XmlElement departureIDNode = doc.CreateElement("DepartureID");
                departureIDNode.InnerText = departure.GetFplStyleDescription(true, false);
                flightplan.AppendChild(departureIDNode);
                XmlElement departureLLANode = doc.CreateElement("DepartureLLA");
                departureLLANode.InnerText = departure.location.ToGpsCoords();
                flightplan.AppendChild(departureLLANode);
                XmlElement destinationIDNode = doc.CreateElement("DestinationID");
                destinationIDNode.InnerText = arrival.GetFplStyleDescription(false, true);
                flightplan.AppendChild(destinationIDNode);
                XmlElement destinationLLANode = doc.CreateElement("DestinationLLA");
                destinationLLANode.InnerText = arrival.location.ToGpsCoords();
                flightplan.AppendChild(destinationLLANode);
                XmlElement descrNode = doc.CreateElement("Descr");
                descrNode.InnerText = departure.GetFplStyleDescription(false, false) + " to " + arrival.GetFplStyleDescription(false,false);
                flightplan.AppendChild(descrNode);
                XmlElement departureNameNode = doc.CreateElement("DepartureName");
                departureNameNode.InnerText = departure.GetFplStyleDescription(false, false);
                flightplan.AppendChild(departureNameNode);
                XmlElement destinationNameNode = doc.CreateElement("DestinationName");
                destinationNameNode.InnerText = arrival.GetFplStyleDescription(false,false);
                flightplan.AppendChild(destinationNameNode);
                XmlElement appVersionNode = doc.CreateElement("AppVersion");
                XmlElement appVersionMajorNode = doc.CreateElement("AppVersionMajor");
                XmlElement appVersionBuildNode = doc.CreateElement("AppVersionBuild");
                appVersionMajorNode.InnerText = "11";
                appVersionBuildNode.InnerText = "282174";
                appVersionNode.AppendChild(appVersionMajorNode);
                appVersionNode.AppendChild(appVersionBuildNode);
                flightplan.AppendChild(appVersionNode);

                // The second argument to GetAtcWaypoint is 0 for the first waypoint, 1 for the
                // last and 2 for those between.
                for (int i = 0; i < waypoints.Count; i++)
                {
                    if (i == 0)
                    {
                        flightplan.AppendChild(waypoints[i].GetAtcWaypoint(doc, 0));
                        continue;
                    }
                    if (i == waypoints.Count - 1)
                    {
                        flightplan.AppendChild(waypoints[i].GetAtcWaypoint(doc, 1));
                        continue;
                    }
                    flightplan.AppendChild(waypoints[i].GetAtcWaypoint(doc, 2));
                }
                simBaseDocument.AppendChild(flightplan);
                // The path is joined with "/", whereas the file constructor joins with "\\".
                // XmlDocument.Save overwrites an existing file.
                doc.Save(path + "/" + fileName);
            }
        }
    }
}
