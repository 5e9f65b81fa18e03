/*
 * A serialisable leg between two waypoints with its distance and whole-number heading, each field
 * marked as a DataMember.
 */
using System.Runtime.Serialization;

namespace DalviVio.Core
{
    [DataContract]
    public class Segment
    {
        [DataMember]
        public Waypoint Departure;
        [DataMember]
        public Waypoint Arrival;
        [DataMember]
        public double Distance;
        [DataMember]
        public int Heading;
    }
}
