/*
 * The trip that Response brings; TripPage shows its pickup, time, notes and phone, and sends codes
 * by its id.
 */
using System;

namespace Syrenex.Models
{
    public class Trip
    {
        public string id { get; set; }

        public string pickup { get; set; }

        public DateTime pickup_at { get; set; }

        public string notes { get; set; }

        public Location geolocation { get; set; }

        public string phone { get; set; }
    }
}
