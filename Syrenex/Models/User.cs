/*
 * Holds a driver's company and cab, the same pair that Settings keeps.
 */
namespace Syrenex.Models
{
    public class User
    {
        public string Company { get; set; }

        public string Cab { get; set; }
    }
}
