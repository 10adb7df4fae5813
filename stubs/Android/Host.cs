// Stand-in for the Android system that runs the app: the main thread's loop, the activity stack
// with its lifecycle, the posted notifications, and the device's GPS fix, phone number and data
// folder (SYRENEX_DEVICE_DATA). The device program and the tests drive it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace AndroidHost
{
    /// <summary>
    /// The main thread: posted work, timers and the app's async continuations run on it in order.
    /// </summary>
    public sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly HashSet<Timer> timers = new HashSet<Timer>();
        readonly Thread thread;

        public Looper()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public DateTime LastActivity { get; private set; } = DateTime.UtcNow;

        public bool IsCurrent => Thread.CurrentThread == thread;

        public bool Idle => queue.Count == 0 && DateTime.UtcNow - LastActivity > TimeSpan.FromMilliseconds(300);

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                // An exception from posted work is only logged and the loop goes on, unlike
                // Android, where an uncaught exception on the main thread ends the process.
                try { action(); }
                catch (Exception e) { Host.Log("app error: " + e); }
                LastActivity = DateTime.UtcNow;
            }
        }

        public void Post(Action action)
        {
            try { queue.Add(action); }
            catch (InvalidOperationException) { }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrent)
                return function();
            var result = new TaskCompletionSource<T>();
            Post(() =>
            {
                try { result.SetResult(function()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                lock (timers)
                    if (!timers.Contains(timer))
                        return;
                if (!callback())
                    lock (timers)
                        if (timers.Remove(timer))
                            timer.Dispose();
            }), null, interval, interval);
            lock (timers)
                timers.Add(timer);
        }

        /// <summary>The process ends: nothing more runs on this loop.</summary>
        public void Quit()
        {
            queue.CompleteAdding();
            lock (timers)
            {
                foreach (var timer in timers)
                    timer.Dispose();
                timers.Clear();
            }
        }
    }

    public static class Host
    {
        static Type launcher;
        static int notificationOrder;

        public static Looper Looper { get; private set; }

        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("SYRENEX_DEVICE_DATA")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "syrenex-device");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string PackageName { get; private set; }

        public static Application Application { get; private set; }

        /// <summary>The task's activities, the one in front last.</summary>
        public static List<Activity> Activities { get; } = new List<Activity>();

        public static Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();

        public static NotificationManager NotificationManager { get; } = new NotificationManager();

        /// <summary>The GPS fix; null while the GPS is off.</summary>
        public static Android.Locations.Location Gps { get; set; }

        public static string PhoneNumber { get; set; }

        public static Activity Top => Activities.LastOrDefault();

        public static bool InFront => Top?.IsResumed == true;

        public static void Log(string message) => Console.WriteLine("[device] " + message);

        /// <summary>
        /// Starts the app's process as Android does: its [Application] class with OnCreate, then the
        /// launcher activity.
        /// </summary>
        public static void Boot(Assembly app)
        {
            Looper?.Quit();
            Looper = new Looper();
            Activities.Clear();
            Notifications.Clear();
            PackageName = (string)XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root.Attribute("package");
            launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var type = app.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            Looper.Invoke(() =>
            {
                Application = (Application)Activator.CreateInstance(type, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();
            });
            Open();
        }

        /// <summary>The launcher: the task comes back to the front, or the launcher activity starts.</summary>
        public static void Open() => Looper.Post(() =>
        {
            if (Top == null)
            {
                StartActivity(new Intent(Application, launcher));
            }
            else
            {
                Top.PerformStart();
                Top.PerformResume();
            }
        });

        /// <summary>The home button: the app goes to the background.</summary>
        public static void Home() => Looper.Post(() =>
        {
            Top?.PerformPause();
            Top?.PerformStop();
        });

        public static void Back() => Looper.Post(() => Top?.OnBackPressed());

        /// <summary>A tap on the newest notification sends its content intent.</summary>
        public static void TapNotification() => Looper.Post(() =>
        {
            var notification = Notifications.Values.OrderBy(n => n.Order).LastOrDefault();
            if (notification == null)
                Log("no notification");
            else
                notification.ContentIntent?.Send();
        });

        internal static void Notify(int id, Notification notification)
        {
            notification.Order = ++notificationOrder;
            Notifications[id] = notification;
            Log("notification posted: " + notification.Title + " - " + notification.Text);
            if (notification.Sound != null)
                Log("sound " + notification.Sound);
        }

        /// <summary>An activity comes to the front over the current one, or over none when the task is cleared.</summary>
        public static void StartActivity(Intent intent, bool clearTask = false) => Looper.Post(() =>
        {
            if (clearTask)
                foreach (var old in Activities.ToArray())
                    Destroy(old);
            var previous = Top;
            previous?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            Activities.Add(activity);
            activity.PerformCreate();
            if (!activity.IsFinishing)
            {
                activity.PerformStart();
                activity.PerformResume();
            }
            previous?.PerformStop();
        });

        /// <summary>
        /// Here the finished activity is paused, stopped and destroyed before the one below
        /// restarts and resumes. Android resumes the one below right after the pause, and only then
        /// stops and destroys the finished one.
        /// </summary>
        internal static void Finish(Activity activity) => Looper.Post(() =>
        {
            if (!Activities.Contains(activity))
                return;
            bool wasTop = activity == Top;
            Destroy(activity);
            if (wasTop && Top != null)
            {
                Top.PerformStart();
                Top.PerformResume();
            }
        });

        static void Destroy(Activity activity)
        {
            activity.PerformPause();
            activity.PerformStop();
            activity.PerformDestroy();
            Activities.Remove(activity);
        }
    }
}
