/*
 * Holds one nearby place's formatted address, as GoogleMapsService returns them.
 */
namespace Syrenex.Models
{
    public class Place
    {
        public string FormattedAddress { get; set; }
    }
}
