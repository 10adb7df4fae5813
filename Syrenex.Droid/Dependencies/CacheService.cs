using System.IO;
using System.Threading.Tasks;
using Android.App;
using Syrenex.Dependencies;

[assembly: Xamarin.Forms.Dependency(typeof(Syrenex.Droid.Dependencies.CacheService))]

namespace Syrenex.Droid.Dependencies
{
	/// <summary>
	/// The app's cached objects are files in its cache folder named after their type.
	/// </summary>
	public class CacheService : ICache
	{
		public Task RemoveObjects<T> ()
		{
			foreach (var file in Directory.GetFiles (Application.Context.CacheDir.AbsolutePath, typeof (T).FullName + "*"))
				File.Delete (file);
			return Task.CompletedTask;
		}
	}
}
