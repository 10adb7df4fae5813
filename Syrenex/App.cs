using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Syrenex.Models;
using Syrenex.Dependencies;
using Syrenex.Helpers;

namespace Syrenex
{
    /// <summary>
    /// Application entry of the app
    /// </summary>
    public class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Trip information if the user enter to the app with notification
        /// </summary>
        public static Response Args;

        /// <summary>
        /// Send Current Location Task
        /// </summary>
        public static SendCurrentLocation SendCurrentLocationTask;

        /// <summary>
        /// Search Trip Task
        /// </summary>
        public static SearchTrip SearchTripTask;

        /// <summary>
        /// Constructor of the application
        /// </summary>
        public App()
        {
            // The company is written before the check below, so that check only ever depends on
            // whether a cab is stored.
            Syrenex.Helpers.Settings.Company = "Syrenex";

            // Location reporting is set up here for every launch; LoginPage cancels it and
            // restarts it only after a login succeeds.
            SendCurrentLocationTask = new SendCurrentLocation();
            SendCurrentLocationTask.Initializer();

            SearchTripTask = new SearchTrip();

            if(Syrenex.Helpers.Settings.Company != string.Empty && Syrenex.Helpers.Settings.Cab != string.Empty)
            {
                // Args is read once at construction, so a trip handed over after this point does
                // not reach the confirmation page from here.
                if(Args != null)
                {
                    MainPage = new Syrenex.Pages.ConfirmationPage(Args.trip);
                }
                else
                {
                    // Without a trip request, a signed-in driver lands on standby, wrapped in a
                    // navigation page so its toolbar items show.
                    MainPage = Generals.CreateNavPage(new Syrenex.Pages.StandByPage());
                }
            }
            else
            {
                MainPage = new Syrenex.Pages.LoginPage();
            }
		}

		protected override void OnStart()
		{
            // Notifications are cleared on start, sleep and resume, so stale trip alerts do not
            // pile up while the app is open or in the background.
            DependencyService.Get<IGeneralServices>().ClearNotifications();
        }

		protected override void OnSleep()
		{
            DependencyService.Get<IGeneralServices>().ClearNotifications();
        }

		protected override void OnResume()
		{
            DependencyService.Get<IGeneralServices>().ClearNotifications();
        }
	}
}
