/*
 * A serializable route waypoint that can be built from an AtcWaypoint, rendered as a flight-plan
 * ident string, or written as an ATCWaypoint XML element. The constructor derives description from
 * the type: VOR and NDB lookups, "ident - region" for intersections, the ident for airports, and
 * the id for user and custom points. The tooltip copies the description, and magvar is computed
 * from the location. Both output methods parse description back and expect the ident as its first
 * space-separated word. Points with no description, and Poi points, become CUSTD or CUSTA at the
 * ends of a route and User points in between.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Xml;
using System.Runtime.Serialization;

namespace DalviVio.Core
{
    [DataContract]
    public class Waypoint
    {
        [DataMember]
        public Coord location { get; set; }
        [DataMember]
        public string description { get; set; } = "";
        [DataMember]
        public string type { get; set; } = "";
        [DataMember]
        public string name { get; set; } = "";
        [DataMember]
        public string tooltip { get; set; } = "";
        [DataMember]
        public bool passed { get; set; }
        [DataMember]
        public double? magvar { get; set; }

        public Waypoint() { }

        public Waypoint(AtcWaypoint wp)
        {
            this.location = wp.Loc.ToCoord();
            this.type = wp.Type;
            if (wp.Type == "VOR") {
                this.description = Vor.GetDescription(wp.Ident, wp.Region);
            }
            if (wp.Type == "NDB") {
                this.description = Ndb.GetDescription(wp.Ident, wp.Region);
            }
            if (wp.Type == "Intersection") {
                this.description = wp.Ident + " - " + wp.Region;
            }
            if (wp.Type == "Airport") {
                this.description = wp.Ident;
            }
            // A User point whose id is "Custom" keeps an empty description, so both output methods
            // later treat it as a custom point.
            if (wp.Type == "User" && wp.Id != "Custom") {
                this.description = wp.Id;
            }
            if(wp.Type == "Custom" && wp.Id != "") {
                this.description = wp.Id;
            }
            // Needs location to be set, which happens above; magvar is computed once here and not
            // refreshed.
            this.magvar = location.ToLocation().GetMagVar();
            this.tooltip = this.description;
        }

        /// <summary>
        /// With no flags, a VOR described as "ABC Example" yields "ABC". A User or Poi point yields
        /// its description encoded by WebSec.MsfsEncode. Any case not handled returns "".
        /// </summary>
        public string GetFplStyleDescription(bool dep = false, bool arr = false) {
            if(type.ToUpper() == "VOR" || type.ToUpper() == "NDB" || type == "Intersection") {
                if(description.StartsWith("CUSTA")) {
                    return "Custom arrival";
                } else if (description.StartsWith("CUSTD")) {
                    return "Custom departure";
                }
                return description.Split(' ').First();
            } else if (type == "Airport") {
                return description;
            } else if (type == "Poi" || (type == "User" && description != "")) {
                if (!dep && !arr) {
                    return WebSec.MsfsEncode(description);
                }
            }
            // Reached when dep or arr is set for a Poi, or for a point with an empty description.
            // A User point with a description and a flag set returns "" here.
            if (description == "" || type == "Poi") {
                if (dep) {
                    return "CUSTD";
                } else if (arr) {
                    return "CUSTA";
                }
            }

            return "";
        }

        public XmlElement GetAtcWaypoint(XmlDocument doc, int position)
        {
            // position: 0 for first, 1 for last, 2 for middle
            var desc = description;
            var atcType = type;
            XmlElement icao = doc.CreateElement("ICAO");
            // A position other than 0, 1 or 2 leaves desc and atcType unchanged and later writes
            // an empty ICAO element.
            if (description == "" || type == "Poi")
            {
                if (position == 0)
                {
                    desc = "CUSTD"; //Custom Departure
                    atcType = "Intersection";
                    XmlElement ident = doc.CreateElement("ICAOIdent");
                    ident.InnerText = desc;
                    icao.AppendChild(ident);
                }
                if (position == 2)
                {
                    // At this point atcType still equals type, so only a Poi keeps its encoded
                    // description. Every other middle point is named "Custom".
                    if (atcType == "Poi") {
                        atcType = "User";
                        // With no flags, this returns the Poi's description encoded by
                        // WebSec.MsfsEncode.
                        desc = GetFplStyleDescription();
                    }
                    else {
                        desc = "Custom";
                    }
                    atcType = "User";
                    // A null icao means no ICAO element is written for custom middle points.
                    icao = null;
                }
                if(position == 1) {
                    desc = "CUSTA"; //Custom Arrivel
                    atcType = "Intersection";
                    XmlElement ident = doc.CreateElement("ICAOIdent");
                    ident.InnerText = desc;
                    icao.AppendChild(ident);
                }
            } else if (type == "Airport") {
                // An airport's whole description is used as its ident, with no region.
                XmlElement ident = doc.CreateElement("ICAOIdent");
                ident.InnerText = desc;
                icao.AppendChild(ident);
            } else if (type.ToUpper() == "NDB") {
                desc = GetFplStyleDescription();
                XmlElement ident = doc.CreateElement("ICAOIdent");
                ident.InnerText = description.Split(' ')[0].Trim();
                icao.AppendChild(ident);
                // The region is looked up from the ident and position instead of being parsed from
                // the description.
                string region = Ndb.FindRegion(description.Split(' ')[0], this.location.ToLocation());
                XmlElement iRegion = doc.CreateElement("ICAORegion");
                iRegion.InnerText = region.Trim();
                icao.AppendChild(iRegion);
            }
            else if (type.ToUpper() == "VOR") {
                desc = GetFplStyleDescription();
                XmlElement ident = doc.CreateElement("ICAOIdent");
                ident.InnerText = description.Split(' ')[0].Trim();
                icao.AppendChild(ident);
                string region = Vor.FindRegion(description.Split(' ')[0], this.location.ToLocation());
                XmlElement iRegion = doc.CreateElement("ICAORegion");
                iRegion.InnerText = region.Trim();
                icao.AppendChild(iRegion);
            }
            else {
                // All remaining types but Intersection, User among them, are written without an ICAO
                // element; an Intersection gets its ident and region from its description below.
                desc = GetFplStyleDescription();
                // An Intersection keeps its empty icao so that the block below can fill it.
                if (type != "Intersection") {
                    icao = null;
                }
            }
            XmlElement element = doc.CreateElement("ATCWaypoint");
            element.SetAttribute("id", desc);
            XmlElement stype = doc.CreateElement("ATCWaypointType");
            stype.InnerText = atcType;
            element.AppendChild(stype);
            XmlElement position_element = doc.CreateElement("WorldPosition");
            position_element.InnerText = this.location.ToGpsCoords();
            element.AppendChild(position_element);
            XmlElement speed_max_element = doc.CreateElement("SpeedMaxFP");
            speed_max_element.InnerText = "-1";
            element.AppendChild(speed_max_element);
            if (icao != null) {
                // For "ABCDE - K1", this gives ident "ABCDE" and region "K1". The block runs for
                // every element whose icao survived, so an Airport, VOR or NDB whose description
                // contains '-' gets a second ident and region after those added above.
                if (description != "" && type != "Poi" && description.Contains('-')) {
                    XmlElement ident = doc.CreateElement("ICAOIdent");
                    ident.InnerText = description.Split('-')[0].Trim();
                    icao.AppendChild(ident);

                    XmlElement iRegion = doc.CreateElement("ICAORegion");
                    iRegion.InnerText = description.Split('-')[1].Trim();
                    icao.AppendChild(iRegion);
                }
                element.AppendChild(icao);
            }

            return element;
        }
    }
}
