// Stand-in for Refractored.Xam.Vibrate, which no registry serves: the device's vibrator, which
// writes the vibration to the device's log.
using System;

[assembly: Xamarin.Forms.Dependency(typeof(Refractored.Xam.Vibrate.Vibrate))]

namespace Refractored.Xam.Vibrate.Abstractions
{
    public interface IVibrate
    {
        void Vibration(int milliseconds = 500);
    }
}

namespace Refractored.Xam.Vibrate
{
    public class Vibrate : Abstractions.IVibrate
    {
        public void Vibration(int milliseconds = 500)
        {
            Console.WriteLine("[device] vibration " + milliseconds + " ms");
        }
    }
}
