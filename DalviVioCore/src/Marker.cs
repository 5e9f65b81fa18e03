/*
 * Wraps a single Location given at construction; it has no other state.
 */
using DalviVio.Core.Model;

namespace DalviVio.Core
{
    public class Marker
    {
        public Location Location { get; set; }
        public Marker(Location location)
        {
            Location = location;
        }
    }
}
