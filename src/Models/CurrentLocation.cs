/*
 * Holds a latitude, longitude and altitude as doubles; it has no primary key.
 */
using SQLite;

namespace ralmemex.Models
{
    public class CurrentLocation
    {
        public double CurrentLat { get; set; }
        public double CurrentLng { get; set; }
        public double CurrentAlt { get; set; }
    }
}
