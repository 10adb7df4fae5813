using BindableMapTest.Controls;

namespace Syrenex.Models
{
    /// <summary>
    /// A cab as the rider's map shows it: a pin with the driver's details.
    /// </summary>
    public class Cab : ExtendedPin
    {
        public string Description { get; set; }

        public string Tag { get; set; }

        public string DriverPicture { get; set; }
    }
}
