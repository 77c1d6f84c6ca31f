// Part of the Android stand-in: what Forms asks of the platform (Device.PlatformServices), the
// system resources, and the store of Application.Properties, kept for the life of the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public class PlatformServices : IPlatformServices, ISystemResourcesProvider, IDeserializer
    {
        static readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public bool IsInvokeRequired => !MainThread.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// This is always light here, whatever the system theme. Forms on Android reports the
        /// device's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        public Ticker CreateTicker() => new MainTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        /// <summary>
        /// Android's named text sizes, in sp.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Both of these throw here. Forms on Android returns the app's isolated storage and opens
        /// the URI with an intent.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainThread.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
        }

        /// <summary>
        /// This is always zero-sized here. On Android, Forms measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        /// <summary>
        /// Properties live only in memory for the process and are never written to a file, as Forms
        /// does on Android.
        /// </summary>
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (properties)
            {
                return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(properties));
            }
        }

        internal static void ClearProperties()
        {
            lock (properties)
            {
                properties.Clear();
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> values)
        {
            lock (properties)
            {
                properties.Clear();
                foreach (var value in values)
                {
                    properties[value.Key] = value.Value;
                }
            }
            return Task.CompletedTask;
        }

        class MainTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => MainThread.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
            }
        }
    }

    /// <summary>
    /// Device.Info: the screen's size in pixels and in scaled units, from the display metrics.
    /// </summary>
    public class ScreenInfo : DeviceInfo
    {
        readonly Android.Util.DisplayMetrics metrics;

        public ScreenInfo(Android.Util.DisplayMetrics metrics)
        {
            this.metrics = metrics;
        }

        public override Size PixelScreenSize => new Size(this.metrics.WidthPixels, this.metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(this.metrics.WidthPixels / this.ScalingFactor, this.metrics.HeightPixels / this.ScalingFactor);

        public override double ScalingFactor => this.metrics.Density;
    }
}
