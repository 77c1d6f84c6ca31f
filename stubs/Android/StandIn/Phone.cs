// Part of the Android stand-in: the phone. It starts the app's launcher activity and runs its
// activities' lifecycles, delivers broadcasts, keeps the dialogs on screen, answers intents with the
// apps it has installed, and plays the network, the keys and the fingerprint sensor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Hardware.Fingerprints;

namespace StandIn
{
    public static class Phone
    {
        public static bool IsTablet { get; set; }
        public static bool HasSensor { get; set; } = true;
        public static bool FingerEnrolled { get; set; } = true;
        public static bool ScreenLock { get; set; } = true;
        public static bool NetworkOn { get; private set; } = true;
        public static float Density => IsTablet ? 2f : 2.75f;

        public static List<Activity> Activities { get; } = new List<Activity>();
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>
        /// The intents that other apps were started with, newest last.
        /// </summary>
        public static List<string> OtherApps { get; } = new List<string>();

        internal static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        internal static (Android.OS.CancellationSignal Cancel, FingerprintManager.AuthenticationCallback Callback) Listening;

        internal static readonly InstalledApp[] InstalledApps =
        {
            new InstalledApp("Mail", Intent.ActionSend, null, "message/rfc822"),
            new InstalledApp("Phone", Intent.ActionDial, "tel", null),
            new InstalledApp("Maps", Intent.ActionView, "geo", null),
            new InstalledApp("Browser", Intent.ActionView, "http", null),
            new InstalledApp("Browser", Intent.ActionView, "https", null),
            new InstalledApp("Settings", Android.Provider.Settings.ActionWirelessSettings, null, null)
        };

        static Type launcher;

        public const string ConnectivityChange = "android.net.conn.CONNECTIVITY_CHANGE";

        public static Activity Foreground => Activities.LastOrDefault();

        public static bool InBackground { get; private set; }

        /// <summary>
        /// Starts the main thread and the app's activity marked MainLauncher = true.
        /// </summary>
        public static void Start(Assembly app)
        {
            ResourceTable.Load(app);
            MainThread.Start();
            launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Open();
        }

        /// <summary>
        /// A tap on the app's icon: the launcher activity starts.
        /// </summary>
        public static void Open() => MainThread.Run(() => Launch(new Intent(null, launcher)));

        /// <summary>
        /// Closes the app's activities and clears its data, as the device's settings do: shared
        /// preferences, accounts, Application.Properties and the web view's cookies.
        /// </summary>
        public static void ClearAppData()
        {
            MainThread.Run(() =>
            {
                foreach (var activity in Activities.ToList())
                {
                    activity.Finish();
                }
                Dialogs.Clear();
                OtherApps.Clear();
                Listening = default;
                NetworkOn = true;
                InBackground = false;
            });
            Android.Preferences.PreferenceManager.Clear();
            Xamarin.Auth.AccountStore.Clear();
            PlatformServices.ClearProperties();
            Android.Webkit.CookieManager.Instance.RemoveAllCookies(null);
        }

        internal static void StartActivity(Context from, Intent intent)
        {
            if (intent.Component != null)
            {
                MainThread.Post(() => Launch(intent));
                return;
            }
            var handler = InstalledApps.FirstOrDefault(a => a.Handles(intent));
            if (handler == null)
            {
                throw new ActivityNotFoundException();
            }
            OtherApps.Add(handler.Name + ": " + intent);
        }

        static void Launch(Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            if (Foreground?.IsResumed == true)
            {
                Foreground.PerformPause();
            }
            Activities.Add(activity);
            activity.PerformCreate(null);
            if (!InBackground)
            {
                activity.PerformResume();
            }
        }

        internal static void Finish(Activity activity)
        {
            var wasForeground = Foreground == activity;
            if (activity.IsResumed)
            {
                activity.PerformPause();
            }
            Activities.Remove(activity);
            activity.PerformDestroy();
            Receivers.RemoveAll(r => r.Context == activity);
            Dialogs.RemoveAll(d => d.Context == activity);
            if (wasForeground && Foreground != null && !InBackground)
            {
                Foreground.PerformResume();
            }
        }

        internal static void SendBroadcast(Intent intent)
        {
            foreach (var (receiver, filter, context) in Receivers.ToList().Where(r => r.Filter.Actions.Contains(intent.Action)))
            {
                MainThread.Post(() => receiver.OnReceive(context, intent));
            }
        }

        /// <summary>
        /// Turning the network off or on sends the connectivity broadcast.
        /// </summary>
        public static void SetNetwork(bool on)
        {
            NetworkOn = on;
            SendBroadcast(new Intent(ConnectivityChange));
        }

        /// <summary>
        /// The app goes to the background (pause) or comes back (resume).
        /// </summary>
        public static void SetBackground(bool background)
        {
            InBackground = background;
            if (background && Foreground?.IsResumed == true)
            {
                Foreground.PerformPause();
            }
            else if (!background && Foreground?.IsResumed == false)
            {
                Foreground.PerformResume();
            }
        }

        /// <summary>
        /// The back key: a cancelable dialog closes, else the activity in front handles it.
        /// </summary>
        public static void Back()
        {
            var dialog = Dialogs.LastOrDefault();
            if (dialog != null)
            {
                if (dialog is AlertDialog)
                {
                    dialog.Dismiss();
                }
                return;
            }
            Foreground?.OnBackPressed();
        }

        /// <summary>
        /// A finger on the sensor: recognised ("ok"), not recognised ("no") or a sensor error.
        /// </summary>
        public static void Finger(string result)
        {
            var (cancel, callback) = Listening;
            if (callback == null || cancel.IsCanceled)
            {
                return;
            }
            switch (result)
            {
                case "ok":
                    Listening = default;
                    callback.OnAuthenticationSucceeded(new FingerprintManager.AuthenticationResult());
                    break;
                case "no":
                    callback.OnAuthenticationFailed();
                    break;
                default:
                    Listening = default;
                    callback.OnAuthenticationError(FingerprintState.ErrorLockout, new Java.Lang.String("Too many attempts. Try again later."));
                    break;
            }
        }

        /// <summary>
        /// Waits until the main thread and the web views have been quiet for a while, or the time is
        /// up.
        /// </summary>
        public static void Settle(int quietMilliseconds = 400, int timeoutMilliseconds = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMilliseconds);
            while (DateTime.Now < end && (MainThread.IsBusy || Android.Webkit.WebView.Busy
                || (DateTime.Now - (MainThread.LastTurn > Android.Webkit.WebView.LastStep ? MainThread.LastTurn : Android.Webkit.WebView.LastStep)).TotalMilliseconds < quietMilliseconds))
            {
                Thread.Sleep(25);
            }
        }

        internal class InstalledApp
        {
            readonly string action;
            readonly string scheme;
            readonly string type;

            public InstalledApp(string name, string action, string scheme, string type)
            {
                Name = name;
                this.action = action;
                this.scheme = scheme;
                this.type = type;
            }

            public string Name { get; }

            public bool Handles(Intent intent) => intent.Action == action
                && (scheme == null || string.Equals(intent.Data?.Scheme, scheme, StringComparison.OrdinalIgnoreCase))
                && (type == null || intent.Type == type);
        }
    }
}

namespace Android.Content
{
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
    }
}
