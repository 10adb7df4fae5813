/*
 * Answers the shared code's device calls from Android system services looked up on
 * Application.Context: it clears notifications, reads the last GPS fix, reads telephony values and
 * tags the Parse installation. Each call looks up its service again, and the two telephony getters
 * share one helper for that.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Telephony;
using Garledor.Dependencies;
using Parse;
using Syrenex.Dependencies;

[assembly: Xamarin.Forms.Dependency(typeof(Syrenex.Droid.Dependencies.GeneralServices))]

namespace Syrenex.Droid.Dependencies
{
	/// <summary>
	/// The device's services for the shared code: one class under both interfaces that ask for them.
	/// </summary>
	public class GeneralServices : IGeneralServices, IToolsService
	{
		public void ClearNotifications ()
		{
			var notificationManager = Application.Context.GetSystemService (Context.NotificationService) as NotificationManager;
			// CancelAll removes every notification this app has posted, not only one id.
			notificationManager.CancelAll ();
		}

		/// <summary>
		/// The last GPS fix; empty while there is none.
		/// </summary>
		public Task<Dictionary<string, double>> GetUserLocation ()
		{
			var locationManager = Application.Context.GetSystemService (Context.LocationService) as LocationManager;
			// Only the GPS provider is read, so a fix known only to the network provider leaves
			// the dictionary empty.
			var location = locationManager.GetLastKnownLocation (LocationManager.GpsProvider);
			var result = new Dictionary<string, double> ();
			if (location != null) {
				result.Add ("Latitude", location.Latitude);
				result.Add ("Longitude", location.Longitude);
			}
			return Task.FromResult (result);
		}

		public string GetDeviceId ()
		{
			return Telephony ().DeviceId;
		}

		public string GetPhoneNumber ()
		{
			return Telephony ().Line1Number;
		}

		public async Task IdentifyInstalltion (string pushId)
		{
			// The id is stored on the current Parse installation under "push_id" and saved to
			// Parse, which lets pushes be sent by that field.
			ParseInstallation.CurrentInstallation ["push_id"] = pushId;
			await ParseInstallation.CurrentInstallation.SaveAsync ();
		}

		/// <summary>
		/// Shared by GetDeviceId and GetPhoneNumber; each call does a fresh service lookup.
		/// </summary>
		static TelephonyManager Telephony ()
		{
			return Application.Context.GetSystemService (Context.TelephonyService) as TelephonyManager;
		}
	}
}
