// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android), which needs
// Android: Forms.Init with the platform services on the main thread's loop, the activity that loads
// the Application, the pages shown with their Appearing and Disappearing, and the alerts, held
// until the device answers them. Nothing is drawn; the device reads the pages.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using AndroidHost;
using Android.OS;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object alertSubscriber = new object();

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            // The [assembly: Dependency] classes are found among the loaded assemblies.
            foreach (var name in activity.GetType().Assembly.GetReferencedAssemblies())
                Assembly.Load(name);
            Device.PlatformServices = new PlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Platform.Android.Platform.Alerts.Clear();
            if (IsInitialized)
                return;
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, alert) => Platform.Android.Platform.Alerts.Add(alert));
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Host.Looper.IsCurrent;

        /// <summary>
        /// RequestedTheme is always Light here. The Android platform reads the theme from the
        /// device's UI mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Host.Looper.Post(action);

        public Ticker CreateTicker() => new LoopTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// GetNamedSize gives fixed numbers for every device and reads neither useOldSizes nor the
        /// element type. Every size other than Micro, Small, Medium and Large, Body and Title
        /// included, gives 14, where the Android platform has its own value for each.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// GetStreamAsync always throws NotSupportedException, where the Android platform fetches
        /// the URI over HTTP.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        /// <summary>
        /// This throws, unlike the Android platform, which gives the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// This only logs the URI, where the Android platform starts an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Host.Log("open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Host.Looper.StartTimer(interval, callback);

        public void QuitApplication() => Host.Log("quit");

        /// <summary>
        /// This gives an empty SizeRequest for every view, where the Android platform measures the
        /// native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }

    /// <summary>
    /// The screen is a fixed 720 x 1280 pixels at scale 2 on every device, where the Android
    /// platform reads the display's metrics.
    /// </summary>
    class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(720, 1280);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 2;
    }

    /// <summary>Signals the running animations about every 16 ms on the main thread, so they end.</summary>
    class LoopTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() => timer = new Timer(_ => Host.Looper.Post(() => SendSignals(-1)), null, 0, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty here, so the Device.Styles text styles that the Android platform
        /// puts in it are not found.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept in properties.json in the device's data folder.</summary>
    class Deserializer : IDeserializer
    {
        static string FilePath => System.IO.Path.Combine(Host.DataFolder, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : null;
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }

    public class FormsApplicationActivity : global::Android.App.Activity
    {
        Application application;
        bool startSent;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.SetCurrentApplication(application);
            Platform.Show(application);
        }

        protected override void OnStart()
        {
            if (application == null)
                return;
            if (startSent)
            {
                application.SendResume();
            }
            else
            {
                startSent = true;
                application.SendStart();
            }
        }

        protected override void OnStop() => application?.SendSleep();

        public override void OnBackPressed()
        {
            var main = application?.MainPage;
            if (main != null && main.Navigation.ModalStack.Count > 0)
                main.Navigation.PopModalAsync();
            else if (main == null || !main.SendBackButtonPressed())
                base.OnBackPressed();
        }
    }

    /// <summary>What the screen shows: the main page (or the top modal page) and the open alerts.</summary>
    public static class Platform
    {
        static Application shown;
        static Page mainPage;

        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public static Page CurrentPage
        {
            get
            {
                var page = mainPage?.Navigation.ModalStack.LastOrDefault() ?? mainPage;
                if (page != null && !page.IsPlatformEnabled)
                {
                    page.IsPlatformEnabled = true;
                    page.SendAppearing();
                }
                return (page as NavigationPage)?.CurrentPage ?? page;
            }
        }

        /// <summary>Answers the newest alert with the button of that text.</summary>
        public static void Answer(string button)
        {
            var alert = Alerts.Last();
            bool accepted = string.Equals(button, alert.Accept, StringComparison.OrdinalIgnoreCase);
            if (!accepted && !string.Equals(button, alert.Cancel, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("the alert has no button " + button);
            Alerts.Remove(alert);
            alert.SetResult(accepted);
        }

        internal static void Show(Application application)
        {
            if (shown != null)
                shown.PropertyChanged -= MainPageChanged;
            shown = application;
            mainPage = null;
            application.PropertyChanged += MainPageChanged;
            SetMainPage(application.MainPage);
        }

        static void MainPageChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                SetMainPage(shown.MainPage);
        }

        static void SetMainPage(Page page)
        {
            var old = mainPage;
            mainPage = page;
            if (old is NavigationPage oldNavigation)
            {
                oldNavigation.Pushed -= Pushed;
                oldNavigation.Popped -= Popped;
            }
            old?.SendDisappearing();
            if (page == null)
                return;
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigation)
            {
                foreach (var child in navigation.Pages)
                    child.IsPlatformEnabled = true;
                navigation.Pushed += Pushed;
                navigation.Popped += Popped;
            }
            page.SendAppearing();
        }

        static void Pushed(object sender, NavigationEventArgs e)
        {
            var stack = ((NavigationPage)sender).Navigation.NavigationStack;
            if (stack.Count > 1)
                stack[stack.Count - 2].SendDisappearing();
            e.Page.IsPlatformEnabled = true;
            e.Page.SendAppearing();
        }

        static void Popped(object sender, NavigationEventArgs e)
        {
            e.Page.SendDisappearing();
            ((NavigationPage)sender).CurrentPage.SendAppearing();
        }
    }
}
