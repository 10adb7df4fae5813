/*
 * Latitude and longitude pair that Send fills and the geocode call sends.
 */
namespace Syrenex.Models
{
    public class Location
    {
        public double latitude { get; set; }

        public double longitude { get; set; }
    }
}
