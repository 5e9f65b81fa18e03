/*
 * Holds one waypoint parsed from a flight plan by Fpl: its id attribute, type, position, ICAO
 * ident and region.
 */
namespace DalviVio.Core
{
    public class AtcWaypoint
    {
        public string Id
        {
            get; set;
        }
        public string Type
        {
            get; set;
        }
        public Location Loc
        {
            get; set;
        }
        public string Ident
        {
            get; set;
        }
        public string Region
        {
            get; set;
        }
    }
}
