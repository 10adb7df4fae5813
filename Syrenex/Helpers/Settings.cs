/*
 * Gathers the app's persisted settings and a few fixed values in one static class. Each stored
 * value is a string kept through CrossSettings.Current under a fixed key and read with a default,
 * so an unset key reads as that default. The other members are constant key names, a zero position
 * and two palette colours.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Syrenex.Helpers
{
    /// <summary>
    /// The app's settings, kept on the device by Plugin.Settings.
    /// </summary>
    public static class Settings
    {
        private static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        /// <summary>
        /// These are key names, not values: TripEnd and Phone name entries kept elsewhere, such as
        /// Phone in Application.Current.Properties, which VerificationPage writes.
        /// </summary>
        public static string TripEndKey { get { return "TripEnd"; } }

        public static string PhoneKey { get { return "Phone"; } }

        /// <summary>
        /// Each read builds a new Position at latitude 0 and longitude 0.
        /// </summary>
        public static Position DefaultLocation { get { return new Position(0, 0); } }

        public static Color Color3 { get { return Generals.Palette.SyrenexPrimary; } }

        public static Color Color5 { get { return Generals.Palette.SyrenexTitle; } }

        public static string Company
        {
            get { return AppSettings.GetValueOrDefault("company_key", string.Empty); }
            set { AppSettings.AddOrUpdateValue("company_key", value); }
        }

        public static string Cab
        {
            get { return AppSettings.GetValueOrDefault("cab_key", string.Empty); }
            set { AppSettings.AddOrUpdateValue("cab_key", value); }
        }

        /// <summary>
        /// "False" while the driver is free for a new trip.
        /// </summary>
        public static string Active
        {
            // Kept as text rather than a bool: TripPage writes "True", and a device that never
            // saved it reads "False".
            get { return AppSettings.GetValueOrDefault("active_key", "False"); }
            set { AppSettings.AddOrUpdateValue("active_key", value); }
        }

        public static string ParseAppId
        {
            get { return AppSettings.GetValueOrDefault("parse_app_id_key", string.Empty); }
            set { AppSettings.AddOrUpdateValue("parse_app_id_key", value); }
        }

        public static string ParseAppKey
        {
            get { return AppSettings.GetValueOrDefault("parse_app_key_key", string.Empty); }
            set { AppSettings.AddOrUpdateValue("parse_app_key_key", value); }
        }
    }
}
