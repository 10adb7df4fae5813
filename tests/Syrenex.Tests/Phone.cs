using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Syrenex.Device;
using Syrenex.Server;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syrenex.Tests
{
    /// <summary>
    /// The dispatch server on a free loopback port and the app started on the device as Android
    /// starts it, with a fresh data folder; the test uses the screen as the device does.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly WebApplication web;
        readonly StringWriter log = new StringWriter();
        readonly TextWriter console = Console.Out;

        public Phone(string storedCab = null, bool gps = true)
        {
            web = DispatchServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning" });
            web.StartAsync().Wait();
            Server = web.Services.GetRequiredService<DispatchServer>();
            Environment.SetEnvironmentVariable("SYRENEX_API", web.Urls.First() + "/");
            Environment.SetEnvironmentVariable("SYRENEX_DEVICE_DATA", Directory.CreateTempSubdirectory("syrenex").FullName);
            Console.SetOut(TextWriter.Synchronized(log));
            // A new process: the statics of the one before are gone.
            App.Args = null;
            typeof(Parse.ParsePush).GetField(nameof(Parse.ParsePush.ParsePushNotificationReceived), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Host.Gps = gps ? new Android.Locations.Location(10.5, -66.9) : null;
            if (storedCab != null)
            {
                Helpers.Settings.Cab = storedCab;
                Server.Cabs[storedCab].LoggedIn = true;
            }
            Host.Boot(typeof(Syrenex.Droid.MainActivity).Assembly);
            Until(() => Host.InFront && Platform.CurrentPage != null);
            Settle();
        }

        /// <summary>A logged-in cab whose trip search found the dispatcher's trip.</summary>
        public static Phone WithOffer()
        {
            var phone = new Phone("12");
            phone.Dispatch();
            phone.Run(() => App.SearchTripTask.Send()).Wait();
            phone.Until(() => phone.Page is Pages.ConfirmationPage);
            return phone;
        }

        /// <summary>The offer accepted: the trip in progress.</summary>
        public static Phone OnTrip()
        {
            var phone = WithOffer();
            phone.Tap("<Accept>");
            phone.Until(() => phone.Page is Pages.TripPage);
            return phone;
        }

        /// <summary>A push from the push service, as the device's push command gives it.</summary>
        public void Push() => Ui(() => Parse.ParsePush.Receive(Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(
            "{\"trip\":{\"id\":\"5\",\"pickup\":\"Av. Urdaneta 12\",\"pickup_at\":\"2026-12-13T14:05:00\",\"geolocation\":{\"latitude\":10.51,\"longitude\":-66.91}}}")));

        public DispatchServer Server { get; }

        public string Log => log.ToString();

        public T Ui<T>(Func<T> function) => Host.Looper.Invoke(function);

        public void Ui(Action action) => Host.Looper.Invoke(action);

        public Task Run(Func<Task> step) => Ui(step);

        public Page Page => Ui(() => Platform.CurrentPage);

        public string Screen => Ui(() => Syrenex.Device.Screen.Read().Text);

        public bool Shows(string text) => Screen.Contains(text);

        /// <summary>Waits for the app to come to the given state.</summary>
        public void Until(Func<bool> state)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!state())
            {
                if (DateTime.UtcNow > until)
                    Assert.Fail("timed out on the screen:\n" + Screen);
                Thread.Sleep(30);
            }
        }

        public void Settle() => Until(() => Host.Looper.Idle);

        /// <summary>Taps the nth numbered thing whose line holds the text, then lets the app settle.</summary>
        public void Tap(string text, int nth = 1)
        {
            Ui(() =>
            {
                var screen = Syrenex.Device.Screen.Read();
                var lines = Regex.Matches(screen.Text, @"^\[(\d+)\] .*" + Regex.Escape(text), RegexOptions.Multiline);
                Assert.True(lines.Count >= nth, "no " + text + " on the screen:\n" + screen.Text);
                screen.Tap(int.Parse(lines[nth - 1].Groups[1].Value));
            });
            Settle();
        }

        /// <summary>Types into the screen's entry.</summary>
        public void Type(string value) => Ui(() =>
        {
            var screen = Syrenex.Device.Screen.Read();
            screen.Type(screen.Targets.FindIndex(t => t is Entry) + 1, value);
        });

        /// <summary>Answers the open alert, once it holds the text.</summary>
        public void Answer(string button, string text = "")
        {
            Until(() => Ui(() => Platform.Alerts.Count) > 0);
            Assert.Contains(text, Screen);
            Ui(() => Platform.Answer(button));
            Settle();
        }

        /// <summary>The dispatcher's call: a trip with a pickup point near the device.</summary>
        public string Dispatch(string notes = "Ring twice")
        {
            using var client = new HttpClient();
            var response = client.PostAsJsonAsync(web.Urls.First() + "/trips", new { pickup = "Av. Urdaneta 12", notes, pickup_at = "2026-12-13T14:05:00", latitude = 10.51, longitude = -66.91, phone = "+582125550101" }).Result;
            response.EnsureSuccessStatusCode();
            return Server.Trips.Last().Id;
        }

        public void StopServer() => web.StopAsync().Wait();

        public void Dispose()
        {
            Host.Looper.Quit();
            web.DisposeAsync().AsTask().Wait();
            Console.SetOut(console);
        }
    }
}
