/*
 * Android application class that sets up Parse push at startup and reacts to incoming trip pushes.
 * It listens to activity lifecycle events so resume and pause keep a flag saying whether an
 * activity is in the foreground. Each push is mapped onto a Response; in the foreground it may
 * switch straight to a confirmation page, otherwise it posts a system notification that opens the
 * splash activity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Syrenex.Helpers;
using Syrenex.Models;
using Syrenex.Pages;
using Newtonsoft.Json;
using Parse;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
namespace Syrenex.Droid {
	[Application( Name = "taxiodroid.Syrenex" )]
	public class Syrenex : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks {
		/// <summary>
		/// True after an activity resumes and false after one pauses; picks in-app navigation over
		/// a system notification.
		/// </summary>
		bool applicationOpened;
		public Syrenex( IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer )
			: base( javaReference, transfer ) {
		}
		public override void OnCreate () {
			base.OnCreate();
			// Registered before the push handler is attached, so the foreground flag is tracked
			// from the first activity onward.
			RegisterActivityLifecycleCallbacks(this);
			ParseClient.Initialize(Settings.ParseAppId, Settings.ParseAppKey);
			ParseInstallation.CurrentInstallation.SaveAsync();
			ParsePush.ParsePushNotificationReceived += ProcessNotification;
		}

		void ProcessNotification (object sender, ParsePushNotificationEventArgs args) {
			// Serializing the copied payload and deserializing it maps the loosely typed push keys
			// onto the Response model.
			var keys = new Dictionary<string, object>(args.Payload);
			string payload = JsonConvert.SerializeObject(keys);
			var response = JsonConvert.DeserializeObject<Response>(payload);
			if (applicationOpened) {
				// Needs a non-empty trip id and Settings.Active equal to the exact string "False";
				// any other value ignores the push.
				if (!string.IsNullOrEmpty(response.trip.id) && Settings.Active == "False") {
					Xamarin.Forms.Application.Current.MainPage = new ConfirmationPage(response.trip);
				}
			} else {
				if (Settings.Active == "False") {
					CreateNotification("Syrenex", "Nuevo Viaje Disponible", keys);
				}
			}
		}

		public void CreateNotification( string title, string description, Dictionary<string,object> payload ) {
			var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
			var builder = new Notification.Builder(ApplicationContext);
			string request = JsonConvert.SerializeObject( payload );
			Response response = JsonConvert.DeserializeObject<Response>( request );
			// Stored so the parsed trip is still available once the splash activity is launched
			// from the notification.
			App.Args = response;
			var resultIntent = new Intent( ApplicationContext, typeof(SplashActivity) );

			var stackBuilder = TaskStackBuilder.Create(ApplicationContext);
			stackBuilder.AddNextIntent(resultIntent);
			// Request code 0 with UpdateCurrent reuses one pending intent, updating it instead of
			// adding another.
			var resultPendingIntent = stackBuilder.GetPendingIntent(0, PendingIntentFlags.UpdateCurrent);
			builder.SetContentIntent(resultPendingIntent);
			builder.SetContentTitle(title);
			builder.SetContentText(description);
			builder.SetSmallIcon(Resource.Drawable.logo);
			Bitmap bm = BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.logo);
			builder.SetLargeIcon(bm);
			builder.SetStyle(new Notification.BigTextStyle().BigText(description));
			string path = "android.resource://" + this.ApplicationContext.PackageName + "/raw/new_trip";
			Android.Net.Uri uri = Android.Net.Uri.Parse(path);
			builder.SetSound(uri);
			// The fixed id 1 means a new trip notification replaces the previous one rather than
			// stacking.
			notificationManager.Notify(1, builder.Build());
		}
		public void OnActivityCreated (Activity activity, Bundle savedInstanceState) {
			System.Console.WriteLine(activity.LocalClassName + " Created");
		}

		public void OnActivityDestroyed (Activity activity) {
			System.Console.WriteLine(activity.LocalClassName + " Destroyed");
		}

		public void OnActivityPaused (Activity activity) {
			System.Console.WriteLine(activity.LocalClassName + " Paused");
			// Any paused activity clears the flag until the next resume sets it again.
			applicationOpened = false;
		}

		public void OnActivityResumed (Activity activity) {
			System.Console.WriteLine(activity.LocalClassName + " Resumed");
			applicationOpened = true;
		}

		public void OnActivitySaveInstanceState (Activity activity, Bundle outState) {
			System.Console.WriteLine(activity.LocalClassName + " Saved");
		}

		public void OnActivityStarted (Activity activity) {
			System.Console.WriteLine(activity.LocalClassName + " Started");
		}

		public void OnActivityStopped (Activity activity) {
			System.Console.WriteLine(activity.LocalClassName + " Stopped");
		}
	}
}
