using Android.App;
using Android.OS;

namespace Syrenex.Droid
{
	/// <summary>
	/// The launcher, and the target of the trip notification: it opens MainActivity and closes.
	/// </summary>
	[Activity (Label = "Syrenex Driver", MainLauncher = true, NoHistory = true, Icon = "@drawable/logo", Theme = "@style/SyrenexActionBarTheme")]
	public class SplashActivity : Activity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			StartActivity (typeof (MainActivity));
			Finish ();
		}
	}
}
