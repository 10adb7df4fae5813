// Stand-in for Xamarin.Forms.Maps, which no registry serves: the map view, its pins and the
// geometry the app uses. Nothing is drawn; the device shows the pins as text and taps them.
using System;
using System.Collections.ObjectModel;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Only sets the flag; the library's Init also prepares its Android map services.
        /// </summary>
        public static void Init(object activity, object bundle)
        {
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street, Satellite, Hybrid }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * 1609.344);
        }
    }

    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }

    public class Pin
    {
        public PinType Type { get; set; }

        public Position Position { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }

        public event EventHandler Clicked;

        /// <summary>What the map does when the pin's marker is tapped.</summary>
        public void SendTap()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Map : View
    {
        public Map()
        {
        }

        public Map(MapSpan region)
        {
            VisibleRegion = region;
        }

        public bool IsShowingUser { get; set; }

        public bool HasScrollEnabled { get; set; }

        public bool HasZoomEnabled { get; set; }

        public MapType MapType { get; set; }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// Sets VisibleRegion at once and accepts null; the library throws ArgumentNullException on
        /// null, and its renderer sets VisibleRegion only after the move.
        /// </summary>
        public void MoveToRegion(MapSpan region)
        {
            VisibleRegion = region;
        }
    }
}
