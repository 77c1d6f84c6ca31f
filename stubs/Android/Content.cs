// Stand-in for Android.Content (contexts, intents, broadcasts, shared preferences), its Res and PM
// parts, and the device's other services that the app asks for (connectivity, keyguard, settings).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string FingerprintService = "fingerprint";
        public const string ConnectivityService = "connectivity";
        public const string KeyguardService = "keyguard";

        public Resources Resources { get; } = new Resources();
        public AssetManager Assets { get; } = new AssetManager();
        /// <summary>
        /// Returns this context itself, where Android gives the separate application-wide context.
        /// </summary>
        public Context ApplicationContext => this;
        public Java.Lang.ClassLoader ClassLoader { get; } = new Java.Lang.ClassLoader();
        public PackageManager PackageManager { get; } = new PackageManager();
        public Resources.Theme Theme { get; } = new Resources.Theme();

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            FingerprintService => new Hardware.Fingerprints.FingerprintManager(),
            ConnectivityService => new Net.ConnectivityManager(),
            KeyguardService => new App.KeyguardManager(),
            _ => null
        };

        public string GetString(int resId) => Resources.GetString(resId);

        public void StartActivity(Intent intent) => StandIn.Phone.StartActivity(this, intent);

        public void SendBroadcast(Intent intent) => StandIn.Phone.SendBroadcast(intent);

        /// <summary>
        /// The connectivity broadcast is sticky: a new receiver gets the last one at once.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            StandIn.Phone.Receivers.Add((receiver, filter, this));
            var sticky = new Intent(StandIn.Phone.ConnectivityChange);
            if (filter.Actions.Contains(sticky.Action))
            {
                StandIn.MainThread.Post(() => receiver.OnReceive(this, sticky));
                return sticky;
            }
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            // Ignores a receiver that was never registered, where Android throws
            // IllegalArgumentException.
            StandIn.Phone.Receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>
        /// The permissions the manifest asks for are granted at install.
        /// </summary>
        public Permission CheckCallingOrSelfPermission(string permission) => Permission.Granted;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraEmail = "android.intent.extra.EMAIL";

        public Intent()
        {
        }

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Type Component { get; }
        public string Action { get; }
        public Net.Uri Data { get; }
        public string Type { get; private set; }
        public Dictionary<string, string[]> Extras { get; } = new Dictionary<string, string[]>();

        public Intent PutExtra(string name, string[] value)
        {
            Extras[name] = value;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public override string ToString() => string.Join(" ", new[] { Action, Data?.ToString(), Type }.Where(s => s != null))
            + string.Concat(Extras.Select(e => $" {e.Key}={string.Join(",", e.Value)}"));
    }

    public class IntentFilter : Java.Lang.Object
    {
        public List<string> Actions { get; } = new List<string>();

        public void AddAction(string action)
        {
            Actions.Add(action);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Java.Lang.RuntimeException
        {
        }

        public class Theme : Java.Lang.Object
        {
            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(attrs);
        }

        /// <summary>
        /// The phone and the tablet are both held upright when the app starts.
        /// </summary>
        public Util.DisplayMetrics DisplayMetrics => new Util.DisplayMetrics
        {
            WidthPixels = StandIn.Phone.IsTablet ? 1600 : 1080,
            HeightPixels = StandIn.Phone.IsTablet ? 2560 : 2340,
            Density = StandIn.Phone.Density
        };

        public bool GetBoolean(int id) => bool.Parse(StandIn.ResourceTable.Value(id));

        public string GetString(int id) => StandIn.ResourceTable.Value(id);

        /// <summary>
        /// The app's own resources; the system's (package "android") are not kept here.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            defPackage == "android" ? 0 : StandIn.ResourceTable.Id(char.ToUpper(defType[0]) + defType.Substring(1), name);

        /// <summary>
        /// Always throws in this stub, where Android returns the pixel size of any dimension
        /// resource that exists.
        /// </summary>
        public int GetDimensionPixelSize(int id) => throw new NotFoundException();
    }

    public class TypedArray : Java.Lang.Object
    {
        readonly int[] attrs;

        internal TypedArray(int[] attrs)
        {
            this.attrs = attrs;
        }

        /// <summary>
        /// The action bar is 56dp high; other attributes are not themed here.
        /// </summary>
        public float GetDimension(int index, float defValue) =>
            attrs[index] == Android.Resource.Attribute.ActionBarSize ? 56 * StandIn.Phone.Density : defValue;

        public void Recycle()
        {
        }
    }

    public class AssetManager : Java.Lang.Object
    {
    }

    public class ColorStateList : Java.Lang.Object
    {
        /// <summary>
        /// The color is dropped, so a list made here holds no color, unlike Android.
        /// </summary>
        public ColorStateList(Graphics.Color color)
        {
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
        Denied = -1
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleInstance = 3
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 65536
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Answers which of the phone's installed apps handle an intent.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Matches only the apps the phone is set up with, and the flags are ignored.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            StandIn.Phone.InstalledApps.Where(app => app.Handles(intent)).Select(app => new ResolveInfo { Name = app.Name }).ToList();
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string uri;

        Uri(string uri)
        {
            this.uri = uri;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => uri.Contains(':') ? uri.Substring(0, uri.IndexOf(':')) : null;

        public override string ToString() => uri;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        /// <summary>
        /// Always true here, because the phone's network state only decides whether
        /// ConnectivityManager gives an info at all, while Android reports the real connection
        /// state.
        /// </summary>
        public bool IsConnectedOrConnecting => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>
        /// Null while the phone has no network.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => StandIn.Phone.NetworkOn ? new NetworkInfo() : null;
    }
}

namespace Android.Preferences
{
    using Android.Content;

    /// <summary>
    /// The app's default shared preferences, kept for the life of the process.
    /// </summary>
    public static class PreferenceManager
    {
        static readonly Store store = new Store();

        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => store;

        internal static void Clear()
        {
            lock (store.Values)
            {
                store.Values.Clear();
            }
        }

        class Store : ISharedPreferences
        {
            internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public bool GetBoolean(string key, bool defValue)
            {
                lock (Values)
                {
                    // A value stored with the other type makes this cast throw
                    // InvalidCastException, where Android throws ClassCastException.
                    return Values.TryGetValue(key, out var value) ? (bool)value : defValue;
                }
            }

            public string GetString(string key, string defValue)
            {
                lock (Values)
                {
                    return Values.TryGetValue(key, out var value) ? (string)value : defValue;
                }
            }

            public ISharedPreferencesEditor Edit() => new Editor(this);
        }

        /// <summary>
        /// Changes wait in the editor until Commit or Apply writes them.
        /// </summary>
        class Editor : ISharedPreferencesEditor
        {
            readonly Store store;
            readonly List<Action<Dictionary<string, object>>> changes = new List<Action<Dictionary<string, object>>>();

            public Editor(Store store)
            {
                this.store = store;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Change(v => v[key] = value);

            public ISharedPreferencesEditor PutString(string key, string value) => Change(v => v[key] = value);

            public ISharedPreferencesEditor Remove(string key) => Change(v => v.Remove(key));

            ISharedPreferencesEditor Change(Action<Dictionary<string, object>> change)
            {
                changes.Add(change);
                return this;
            }

            public bool Commit()
            {
                lock (store.Values)
                {
                    changes.ForEach(change => change(store.Values));
                }
                changes.Clear();
                // Always returns true, as no write can fail here; Android returns false when
                // writing fails.
                return true;
            }

            public void Apply() => Commit();
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWirelessSettings = "android.settings.WIRELESS_SETTINGS";
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
        }
    }

    public static class Resource
    {
        public static class Attribute
        {
            public const int ActionBarSize = 16843499;
        }

        public static class Color
        {
            public const int Transparent = 17170445;
        }
    }
}
