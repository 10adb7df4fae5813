/*
 * Android entry activity: keeps the screen on, initializes Xamarin.Forms and its maps, publishes
 * itself statically, then loads the shared App.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.OS;
using Android.Locations;

namespace Syrenex.Droid
{
	[Activity (Label = "Syrenex Driver", ScreenOrientation=ScreenOrientation.Portrait, ConfigurationChanges=ConfigChanges.Orientation | ConfigChanges.ScreenSize,Theme="@style/SyrenexActionBarTheme")]
	public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
	{
		/// <summary>
		/// Assigned in OnCreate, so it stays null before the activity is first created.
		/// </summary>
		public static MainActivity Instance;
		public static Context AppContext;

		public MainActivity ()
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			Window.SetFlags (WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
			// Forms must be initialized before the maps initialization and LoadApplication below.
			Xamarin.Forms.Forms.Init (this, bundle);

			Xamarin.FormsMaps.Init (this, bundle);

			Instance = this;
			AppContext = this;

			LoadApplication (new App ());
		}
	}
}
