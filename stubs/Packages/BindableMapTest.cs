// Stand-in for BindableMapTest, which no registry serves: a map whose pins follow a list of items.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BindableMapTest.Models.Tools;
using Xamarin.Forms.Maps;

namespace BindableMapTest.Models.Tools
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}

namespace BindableMapTest.Controls
{
    public class ExtendedPin
    {
        public string Name { get; set; }

        public string Details { get; set; }

        public Location Location { get; set; }

        public string PinIcon { get; set; }
    }

    public class ExtendedMap : Map
    {
        public ExtendedMap(MapSpan region) : base(region)
        {
        }

        public ObservableCollection<ExtendedPin> Items { get; } = new ObservableCollection<ExtendedPin>();

        /// <summary>Replaces the items and their pins with the given ones; null leaves them.</summary>
        public void UpdatePins(IEnumerable<ExtendedPin> items)
        {
            if (items == null)
                return;
            Items.Clear();
            Pins.Clear();
            foreach (var item in items)
            {
                Items.Add(item);
                Pins.Add(Extensions.PinExtensions.AsPin(item));
            }
        }
    }
}

namespace BindableMapTest.Extensions
{
    using BindableMapTest.Controls;

    public static class PinExtensions
    {
        public static Pin AsPin(this ExtendedPin item)
        {
            return new Pin
            {
                Type = PinType.Place,
                Position = new Position(item.Location.Latitude, item.Location.Longitude),
                Label = item.Name,
                Address = item.Details
            };
        }
    }
}
