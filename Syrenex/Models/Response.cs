namespace Syrenex.Models
{
    /// <summary>
    /// The dispatch server's answer; the field names are the JSON names.
    /// </summary>
    public class Response
    {
        public bool success { get; set; }

        public Trip trip { get; set; }

        public bool trip_assigned { get; set; }

        public string push_id { get; set; }
    }
}
