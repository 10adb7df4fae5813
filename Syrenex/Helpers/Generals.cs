/*
 * Gathers app-wide helpers: fixed constants, a colour palette, device location and id lookups,
 * login and logout session handling, and two button animations. Platform work goes through
 * IGeneralServices and ICache implementations, which are resolved from DependencyService on each
 * call. Login and Logout share session state through Settings.Cab. Login stores it after a
 * successful server response, and Logout reads it to build its request and clears it on success.
 * The lookups swallow exceptions and return zeros or an empty string instead of failing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Syrenex.Dependencies;
using Syrenex.Models;
using Garledor;
using Syrenex.Services;

namespace Syrenex.Helpers
{
    public class Generals
    {
        public static int TimerLap { get { return 15; } }

        public static string SendCurrentLocationResult { get { return "SendCurrentLocationResult"; } }


        public static string SearchTripResult { get { return "SearchTripResult"; } }

        /// <summary>
        /// Each property builds a fresh Color from hex on every read. SyrenexCodeButtonOff has the
        /// same value as SyrenexPrimary, and SyrenexCodeButtonOn has the same value as
        /// SyrenexWarning.
        /// </summary>
        public class Palette
        {
            public static Color SyrenexPrimary { get { return Color.FromHex("#24C2CD"); } }

            public static Color SyrenexAlert { get { return Color.FromHex("#E54523"); } }

            public static Color SyrenexWarning { get { return Color.FromHex("#183754"); } }

            public static Color SyrenexCodeButtonOn { get { return Color.FromHex("#183754"); } }
            

            public static Color SyrenexDefault { get { return Color.FromHex("#EAEAEA"); } }

            public static Color SyrenexTitle { get { return Color.FromHex("#353535"); } }

            public static Color SyrenexCodeButtonText { get { return Color.FromHex("#FFFFFF"); } }

            public static Color SyrenexCodeButtonOff { get { return Color.FromHex("#24C2CD"); } }

            public static Color SyrenexStandByBackground { get { return Color.FromHex("#000000"); } }
            
            public static Color SyrenexLoginBackground { get { return Color.FromHex("#2A868E"); } }
            
        }

        /// <summary>
        /// Returns a two-element array with latitude at index 0 and longitude at index 1.
        /// </summary>
        public async Task<double[]> CurrentLocation()
        {
            IGeneralServices generalServices = DependencyService.Get<IGeneralServices>();

            double[] position = new double[2];

            try
            {
                var locations = await generalServices.GetUserLocation();
                
                // Keys are matched by substring and the first match wins. A missing key leaves
                // that slot at 0, either through the default entry or through the catch below.
                var latitude = locations.FirstOrDefault(k => k.Key.Contains("Latitude"));
                position[0] = latitude.Value;

                var longitude = locations.FirstOrDefault(k => k.Key.Contains("Longitude"));
                position[1] = longitude.Value;

            }
            catch(Exception)
            {
                // Any failure resets both values, even if latitude was already set, so callers get
                // {0, 0} rather than a half-filled position.
                position = new double[2];
            }
           
            return position;
        }

        /// <summary>
        /// Returns an empty string when the platform service cannot supply an id for any reason.
        /// </summary>
        public static string GetDeviceId()
        {
            try
            {
                IGeneralServices generalServices = DependencyService.Get<IGeneralServices>();

                return generalServices.GetDeviceId();
            }
            catch (Exception)
            {
                return string.Empty;
            }

        }
       
        public static NavigationPage CreateNavPage(ContentPage NewPage)
        {
            return new NavigationPage(NewPage)
            {
                BarBackgroundColor = Generals.Palette.SyrenexPrimary,
                BarTextColor = Color.White
            };


        }

        /// <summary>
        /// Succeeds only when the response is non-null and flagged as a success.
        /// </summary>
        public static async Task<Boolean> Login(User user)
        {
           
            Response resultMessage = await CabsService.Instance.Login(user);

            if (resultMessage != null && resultMessage.success)
            {
                // save cab to keep logged session
                Settings.Cab = user.Cab;

                // send deviceID to server
                IGeneralServices generalServices = DependencyService.Get<IGeneralServices>();
                // Settings.Cab is already saved at this point, so if this call throws, the
                // exception propagates while the session stays stored.
                await generalServices.IdentifyInstalltion(resultMessage.push_id);
                
                return true;
            }
            else
            {
                return false;
            }
        
        }

        /// <summary>
        /// Builds the request from the stored Company and Cab, so it relies on an earlier Login
        /// having set Settings.Cab.
        /// </summary>
        public static async Task<Boolean> Logout()
        {
            User user = new User
            {
                Company = Settings.Company,
                Cab = Settings.Cab,
            };

            Response resultMessage = await CabsService.Instance.Logout(user);

            if (resultMessage != null && resultMessage.success)
            {
                // clear cab to end logged session
                Settings.Cab = string.Empty;

                // Clearing the cache is best-effort. A failure is ignored so that the location
                // task below is still cancelled and true is returned.
                try
                {
                    ICache cache = DependencyService.Get<ICache>();
                    await cache.RemoveObjects<Trip>();
                }
                catch (Exception){}

                // avtivity end
                App.SendCurrentLocationTask.Cancel();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A shared button animation for AndroidView and iOSView 
        /// </summary>
        /// <param name="button"> A button to animate</param>
        public static async Task AnimateButton(Button button)
        {
            // scaling feedback button animation
            await button.ScaleTo(.9, 150, Easing.CubicInOut);
            // Shrinks to 90% over 150 ms, then restores over another 150 ms, about 300 ms in all.
            await button.ScaleTo(1, 150, Easing.CubicInOut);
           
        }

        /// <summary>
        /// OK Button feedback animation
        /// </summary>
        public static async Task OKFeedbackButtonAnimation(Button button)
        {

            // The original colours are kept so they can be restored after the flash.
            Color backgroundColor = button.BackgroundColor;
            Color textColor = button.TextColor;
            button.TextColor = Color.White;
            button.BackgroundColor = Generals.Palette.SyrenexPrimary;

            // A duration of 0 snaps opacity to half, and it then fades back over 250 ms. Doing
            // this twice gives two flashes over about 500 ms, and the button ends at opacity 1
            // whatever it started at.
            await button.FadeTo(.5, 0, Easing.CubicInOut);
            await button.FadeTo(1, 250, Easing.CubicInOut);
            await button.FadeTo(.5, 0, Easing.CubicInOut);
            await button.FadeTo(1, 250, Easing.CubicInOut);

            button.BackgroundColor = backgroundColor;
            button.TextColor = textColor;
        }

    }
}
