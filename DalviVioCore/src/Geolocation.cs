using System;

namespace DalviVio.Core
{
    /// <summary>
    /// Great-circle distances and headings.
    /// </summary>
    public static class Geolocation
    {
        private const double EarthRadiusNM = 3440.065;

        public static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public static double GetDistanceInNM(Location from, Location to)
        {
            return GetDistanceInNM(from.Latitude, from.Longitude, to.Latitude, to.Longitude);
        }

        public static double GetDistanceInNM(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = ToRadians(lat2 - lat1);
            double dLon = ToRadians(lon2 - lon1);
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return EarthRadiusNM * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>
        /// Initial bearing from one place to another, corrected by the magnetic variation (east
        /// positive) and kept within 0 to 360.
        /// </summary>
        public static double GetTrueHeading(Location from, Location to, double magvar)
        {
            double lat1 = ToRadians(from.Latitude);
            double lat2 = ToRadians(to.Latitude);
            double dLon = ToRadians(to.Longitude - from.Longitude);
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            double bearing = Math.Atan2(y, x) * 180.0 / Math.PI;
            return normalize(bearing - magvar);
        }

        /// <summary>
        /// Turns a magnetic heading into a true one with the magnetic variation (east positive).
        /// </summary>
        public static double GetTrueHeading(double heading, double magvar)
        {
            return normalize(heading + magvar);
        }

        private static double normalize(double heading)
        {
            return (heading % 360 + 360) % 360;
        }
    }
}
