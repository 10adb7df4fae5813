using System.IO;
using Android.App;
using Android.Media;
using Syrenex.Dependencies;

[assembly: Xamarin.Forms.Dependency(typeof(Syrenex.Droid.Dependencies.AudioService))]

namespace Syrenex.Droid.Dependencies
{
	/// <summary>
	/// Plays a sound of the app's raw resources, named by its file.
	/// </summary>
	public class AudioService : IAudio
	{
		public void PlayMp3File (string fileName)
		{
			string path = "android.resource://" + Application.Context.PackageName + "/raw/" + Path.GetFileNameWithoutExtension (fileName);
			MediaPlayer.Create (Application.Context, Android.Net.Uri.Parse (path)).Start ();
		}
	}
}
