// Stand-in for the Android API members that Syrenex.Droid calls. Each works on the system of
// Host.cs: activities start through it, notifications, sounds and window flags go to the device's
// log, and the location, phone and cache come from the device.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Graphics;
using AndroidHost;
using Android.OS;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.Content.Res
{
    public class Resources
    {
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string value;

        Uri(string value)
        {
            this.value = value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => value;
    }
}

namespace Android.Graphics
{
    public class Bitmap
    {
        internal Bitmap(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Returns a Bitmap holding only the id and never fails in this stub, whereas Android
        /// decodes the image and returns null when it can't.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap(id);
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 128 }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = path;
        }

        public string AbsolutePath { get; }
    }
}

namespace Android.Locations
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>
    /// GetLastKnownLocation ignores its provider argument in this stub and gives the same fix for
    /// every provider, whereas Android keeps a separate last fix per provider.
    /// </summary>
    public class LocationManager
    {
        public const string GpsProvider = "gps";

        /// <summary>The device's fix, or null while its GPS is off.</summary>
        public Location GetLastKnownLocation(string provider) => Host.Gps;
    }
}

namespace Android.Telephony
{
    /// <summary>
    /// Both values here are returned without any permission check, and DeviceId is the machine
    /// name; Android returns the modem's IMEI or MEID and throws a SecurityException without the
    /// phone-state permission.
    /// </summary>
    public class TelephonyManager
    {
        public string Line1Number => Host.PhoneNumber;

        public string DeviceId => Environment.MachineName;
    }
}

namespace Android.Media
{
    public class MediaPlayer
    {
        Android.Net.Uri uri;

        /// <summary>
        /// Create never returns null and Start only writes to the log in this stub, whereas Android
        /// returns null when the sound can't be prepared and then plays it.
        /// </summary>
        public static MediaPlayer Create(Context context, Android.Net.Uri uri) => new MediaPlayer { uri = uri };

        public void Start() => Host.Log("sound " + uri);
    }
}

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";
        public const string LocationService = "location";
        public const string TelephonyService = "phone";

        public Context ApplicationContext => Host.Application;

        public string PackageName => Host.PackageName;

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public Java.IO.File CacheDir => new Java.IO.File(Directory.CreateDirectory(System.IO.Path.Combine(Host.DataFolder, "cache")).FullName);

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return Host.NotificationManager;
                case LocationService: return new Android.Locations.LocationManager();
                case TelephonyService: return new Android.Telephony.TelephonyManager();
                default: return null;
            }
        }

        public void StartActivity(Intent intent) => Host.StartActivity(intent);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Type Component { get; }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public static Context Context => Host.Application;

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);

        internal void Each(Action<IActivityLifecycleCallbacks> call) => callbacks.ForEach(call);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : Context
    {
        bool started;
        bool stopped;
        bool resumed;

        public Intent Intent { get; internal set; }

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public bool IsFinishing { get; private set; }

        internal bool IsResumed => resumed;

        public string LocalClassName => GetType().Name;

        public void Finish()
        {
            IsFinishing = true;
            Host.Finish(this);
        }

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// These bodies are empty and nothing checks that an override calls base, unlike Android,
        /// which throws SuperNotCalledException when an override of a lifecycle method skips the
        /// base call.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        static void Callbacks(Action<Application.IActivityLifecycleCallbacks> call) => Host.Application.Each(call);

        internal void PerformCreate()
        {
            OnCreate(null);
            Callbacks(c => c.OnActivityCreated(this, null));
        }

        internal void PerformStart()
        {
            if (started)
                return;
            if (stopped)
                OnRestart();
            OnStart();
            started = true;
            Callbacks(c => c.OnActivityStarted(this));
        }

        internal void PerformResume()
        {
            if (resumed)
                return;
            OnResume();
            resumed = true;
            Callbacks(c => c.OnActivityResumed(this));
        }

        internal void PerformPause()
        {
            if (!resumed)
                return;
            OnPause();
            resumed = false;
            Callbacks(c => c.OnActivityPaused(this));
        }

        internal void PerformStop()
        {
            if (!started)
                return;
            Callbacks(c => c.OnActivitySaveInstanceState(this, new Bundle()));
            OnStop();
            started = false;
            stopped = true;
            Callbacks(c => c.OnActivityStopped(this));
        }

        internal void PerformDestroy()
        {
            OnDestroy();
            Callbacks(c => c.OnActivityDestroyed(this));
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 134217728 }

    public class PendingIntent
    {
        readonly List<Intent> intents;

        internal PendingIntent(List<Intent> intents)
        {
            this.intents = intents;
        }

        /// <summary>Starts the intents in a new task, as the task stack builder's intents do.</summary>
        public void Send()
        {
            for (int i = 0; i < intents.Count; i++)
                Host.StartActivity(intents[i], clearTask: i == 0);
        }
    }

    public class TaskStackBuilder
    {
        readonly List<Intent> intents = new List<Intent>();

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            intents.Add(nextIntent);
            return this;
        }

        /// <summary>
        /// The request code and flags are ignored in this stub, and each call gives a new
        /// PendingIntent; Android matches an existing one and, with UpdateCurrent, updates it in
        /// place.
        /// </summary>
        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags) => new PendingIntent(new List<Intent>(intents));
    }

    public class Notification
    {
        internal int Order;

        public string Title { get; private set; }
        public string Text { get; private set; }
        public PendingIntent ContentIntent { get; private set; }
        public Android.Net.Uri Sound { get; private set; }
        public int SmallIcon { get; private set; }
        public Bitmap LargeIcon { get; private set; }
        public Style NotificationStyle { get; private set; }

        public abstract class Style
        {
        }

        public class BigTextStyle : Style
        {
            public string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetLargeIcon(Bitmap icon) { notification.LargeIcon = icon; return this; }
            public Builder SetStyle(Style style) { notification.NotificationStyle = style; return this; }
            public Builder SetSound(Android.Net.Uri sound) { notification.Sound = sound; return this; }

            public Notification Build() => notification;
        }
    }

    public class NotificationManager
    {
        internal NotificationManager()
        {
        }

        public void Notify(int id, Notification notification) => Host.Notify(id, notification);

        public void CancelAll()
        {
            if (Host.Notifications.Count == 0)
                return;
            Host.Notifications.Clear();
            Host.Log("notifications cleared");
        }
    }
}
