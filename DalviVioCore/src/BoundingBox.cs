using System;

namespace DalviVio.Core
{
    /// <summary>
    /// The latitude and longitude range around a place.
    /// </summary>
    public class BoundingBox
    {
        public Location MinPoint { get; set; }
        public Location MaxPoint { get; set; }

        /// <summary>
        /// A box reaching nm nautical miles north, south, east and west of the location.
        /// </summary>
        public static BoundingBox GetBoundingBox(Location location, int nm)
        {
            double dLat = nm / 60.0;
            double dLon = nm / (60.0 * Math.Max(Math.Cos(Geolocation.ToRadians(location.Latitude)), 0.01));
            return new BoundingBox
            {
                MinPoint = new Location(Math.Max(location.Latitude - dLat, -90), Math.Max(location.Longitude - dLon, -180)),
                MaxPoint = new Location(Math.Min(location.Latitude + dLat, 90), Math.Min(location.Longitude + dLon, 180))
            };
        }
    }
}
