namespace Syrenex.Models
{
    /// <summary>
    /// The rider's trip as the server reports it, and the outcome of creating or cancelling it.
    /// </summary>
    public class TripResponse
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public string Trip { get; set; }

        public string Id { get; set; }

        public bool Assigned { get; set; }

        public Cab Cab { get; set; }

        public string PickupAt { get; set; }
    }
}
