using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AdvisorMobile.Droid.CustomRenderers;
using AndroidX.AppCompat.Widget;
using Java.Lang.Reflect;
using Xamarin.Forms;
using AView = Android.Views.View;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace AdvisorMobile.Droid
{
    [Activity(Icon = "@drawable/icon", Theme = "@style/MyTheme", MainLauncher = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity, NetworkConnectivity.NetworkLostCallback
    {
        private static readonly int FINGERPRINT_PERMISSION_REQUEST_CODE = 0;
        public static Activity activity;
        public static bool isPaused;
        NetworkConnectivity mNetworkChangeReceiver;
        private static Java.Lang.Class ActionMenuItemViewClass;
        static Java.Lang.Reflect.Constructor ActionMenuItemViewConstructor;

        protected override void OnCreate(Bundle bundle)
        {
            activity = this;
            SetContentView(Resource.Layout.Main);
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.forms_toolbar;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.forms_tablayout;
#if DEBUG
            Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
#endif
            // The receiver is registered before the base call, so a connectivity broadcast can
            // reach OnNetworkLost while the activity is still being created.
            RegisterNetworkServiceAction();
            DetermineIsTablet();
            base.OnCreate(bundle);
            Intent intent = new Intent();
            SendBroadcast(intent);
            Xamarin.Forms.Forms.Init(this, bundle);            
            // A null or empty App.Url clears all web view cookies before the app loads, so no
            // earlier web session carries over.
            if (App.Url == null || App.Url == "")
            {
                Android.Webkit.CookieManager.Instance.RemoveAllCookies(null);
                Android.Webkit.CookieManager.Instance.Flush();
            }
            LoadApplication(new App());

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.SetStatusBarColor(Android.Graphics.Color.White);
                int flags = (int)Window.DecorView.SystemUiVisibility;
                flags |= (int)Android.Views.SystemUiFlags.LightStatusBar;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }
            if (IsTablet(this))
            {
                // Width in dp uses the long side on tablets and the short side on phones, matching
                // the landscape or portrait lock set earlier. For example, 1080x2340 px at density
                // 2.75 gives 392 dp on a phone.
                App.ScreenWidth = (int)(Math.Max(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels) / Resources.DisplayMetrics.Density);
            }
            else
            {
                App.ScreenWidth = (int)(Math.Min(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels) / Resources.DisplayMetrics.Density);
            }
            int resourceId = Resources.GetIdentifier("status_bar_height", "dimen", "android");
            int statusBarHeight = 0;
            // Height in dp uses the short side on tablets and the long side on phones, as the width
            // does, since the display may not have turned to the orientation lock yet.
            int realScreenHeight = (int)((IsTablet(this) ? Math.Min(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels) : Math.Max(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels)) / Resources.DisplayMetrics.Density);
            if (resourceId > 0)
            {
                statusBarHeight = (int)(Resources.GetDimensionPixelSize(resourceId) / Resources.DisplayMetrics.Density);
            }
            int id = Resources.GetIdentifier("navigation_bar_height", "dimen", "android");

            int navigationBarHeight = 0;
            if (id > 0)
            {
                navigationBarHeight = (int)(Resources.GetDimensionPixelSize(id) / Resources.DisplayMetrics.Density);
            }
            int resId = Resources.GetIdentifier("config_showNavigationBar", "bool", "android");
            bool hasSoftwareNavigationBar = true;
            if (resId > 0)
            {
                hasSoftwareNavigationBar = Resources.GetBoolean(resId);
            }
            var styledAttributes = Theme.ObtainStyledAttributes(new int[]
               {
                Android.Resource.Attribute.ActionBarSize
               });

            // The dimension comes back in pixels and is converted to dp; if the attribute is
            // missing, the default of 0 makes it contribute nothing.
            int actionBarHeight = (int)(styledAttributes.GetDimension(0, 0) / Resources.DisplayMetrics.Density);
            styledAttributes.Recycle();
            // Usable height in dp is the full height minus the status bar and action bar; the
            // navigation bar height and the software-bar flag are read but not subtracted.
            App.ScreenHeight = realScreenHeight - (statusBarHeight + actionBarHeight);
            // A null manager falls through to the permission branch, so only hardware that is
            // present but reports no sensor disables fingerprint here.
            var fingerprintManager = (Android.Hardware.Fingerprints.FingerprintManager)GetSystemService(FingerprintService);
            if (fingerprintManager != null && !fingerprintManager.IsHardwareDetected)
            {
                // Device doesn't support fingerprint authentication
                GlobalVariables.FingerPrintDisabled = true;

            }
            else
            {
                CheckCallingOrSelfPermission(Android.Manifest.Permission.UseFingerprint);
                if (CheckCallingOrSelfPermission(Android.Manifest.Permission.UseFingerprint) == Android.Content.PM.Permission.Granted)
                {
                    GlobalVariables.FingerPrintDisabled = false;
                }
                else
                {
                    // The result arrives in OnRequestPermissionsResult; until then the fingerprint
                    // flag keeps whatever value it had before.
                    this.RequestPermissions(new string[] { Android.Manifest.Permission.UseFingerprint }, FINGERPRINT_PERMISSION_REQUEST_CODE);

                }
            }
        }
        protected override void OnPause()
        {
            // The flag is static and shared with OnNetworkLost, which skips the logout while
            // paused.
            isPaused = true;
            base.OnPause();
            // A dialog fragment tagged "dialog" is dismissed and removed on pause so it is not
            // restored over a stale state.
            var prev = FragmentManager.FindFragmentByTag("dialog");
            if (prev != null)
            {
                var df = (DialogFragment)prev;
                df.Dismiss();
                FragmentManager.BeginTransaction().Remove(prev).Commit();
            }
            // The receiver is unregistered and nulled on pause; OnResume re-registers it whenever
            // the field is null, which keeps register and unregister calls paired.
            if (mNetworkChangeReceiver != null)
            {
                UnregisterReceiver(mNetworkChangeReceiver);
                mNetworkChangeReceiver = null;
            }
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void RegisterNetworkServiceAction()
        {
            mNetworkChangeReceiver = new NetworkConnectivity();
            mNetworkChangeReceiver.SetNetworkLostCallback(this);
            IntentFilter intentFilter = new IntentFilter();
            intentFilter.AddAction("android.net.conn.CONNECTIVITY_CHANGE");
            RegisterReceiver(mNetworkChangeReceiver, intentFilter);
        }
        public void DetermineIsTablet()
        {
            if (IsTablet(this))
            {
                // Orientation is locked by device class: tablets run in landscape and phones in
                // portrait.
                this.RequestedOrientation = ScreenOrientation.Landscape;
            }
            else
            {
                this.RequestedOrientation = ScreenOrientation.Portrait;
            }

        }

        public override void OnBackPressed()
        {
            // Back navigates inside the web view only for a logged-in session; otherwise the
            // activity finishes and the shared progress reference is cleared.
            if (App.IsLoggedIn && !App.IsLoggedOut)
            {
                CustomWebViewRenderer.customWebView.BackPressed();
            }
            else
            {
                GlobalVariables.progress = null;
                this.Finish();
            }

        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // A denial, an empty result from a cancelled request, or a different request code all
            // disable fingerprint.
            if (requestCode == FINGERPRINT_PERMISSION_REQUEST_CODE && grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
            {
                GlobalVariables.FingerPrintDisabled = false;
            }
            else
            {
                GlobalVariables.FingerPrintDisabled = true;

            }
        }

        public static bool IsTablet(Context context)
        {
            return context.Resources.GetBoolean(Resource.Boolean.isTablet);
        }

        public void OnNetworkLost()
        {
            App.ConnectionLost = true;

            // While paused the lost connection is only recorded in App.ConnectionLost; the logout
            // runs only when the activity is in the foreground.
            if (!MainActivity.isPaused)
            {

                // The embedded web view is torn down before signing out, so it cannot keep loading
                // once the session is reset.
                if (FindViewById<Android.Webkit.WebView>(Resource.Id.webviewone) is Android.Webkit.WebView webview)
                {
                    webview.RemoveAllViews();
                    webview.Destroy();
                }
                App.SignoutReset();
                var intent = new Intent(this, typeof(ReconnectActivity));
                StartActivity(intent);

                GlobalVariables.progress = null;
                this.Finish();
            }
        }

        public void OnNetworkRegained()
        {
            App.ConnectionLost = false;
            
        }
        protected override void OnResume()
        {
            if (MainActivity.isPaused)
            {
                MainActivity.isPaused = false;
            }
            if (mNetworkChangeReceiver == null)
            {
                RegisterNetworkServiceAction();
            }
            base.OnResume();
        }
        /// <summary>
        /// The icon font is loaded once from assets on first use and kept for the life of the
        /// process.
        /// </summary>
        public static Android.Graphics.Typeface Typeface
        {
            get
            {
                if (typeface == null)
                {
                    typeface = Android.Graphics.Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.ApplicationContext.Assets, "FontAwesome.ttf");
                }
                return typeface;
            }
        }
        private static Android.Graphics.Typeface typeface;
        public override AView OnCreateView(string name, Context context, IAttributeSet attrs)
        {
            // Only this exact class name (case ignored) is replaced; every other view inflates
            // normally.
            if (name.Equals("androidx.appcompat.view.menu.ActionMenuItemView", StringComparison.OrdinalIgnoreCase))
            {
                var view = CreateCustomToolbarItem(name, context, attrs);
                if (view != null)
                {
                    return view;
                }
            }
            return base.OnCreateView(name, context, attrs);
        }


        public override AView OnCreateView(AView parent, string name, Context context, IAttributeSet attrs)
        {
            if (name.Equals("androidx.appcompat.view.menu.ActionMenuItemView", StringComparison.OrdinalIgnoreCase))
            {
                var view = CreateCustomToolbarItem(name, context, attrs);
                if (view != null)
                {
                    return view;
                }
            }
            return base.OnCreateView(parent, name, context, attrs);
        }

        /// <summary>
        /// Builds toolbar action items by loading the named class through reflection and calling
        /// its (Context, IAttributeSet) constructor, so the instance can be restyled after layout.
        /// Any reflection failure returns null and the caller falls back to normal inflation.
        /// </summary>
        AView CreateCustomToolbarItem(string name, Context context, IAttributeSet attrs)
        {
            AView view = null;
            try
            {
                // The class and constructor are cached in static fields, so the lookup runs once
                // per process and later calls reuse it.
                if (ActionMenuItemViewClass == null)
                {
                    ActionMenuItemViewClass = ClassLoader.LoadClass(name);
                }
            }
            catch (Java.Lang.ClassNotFoundException)
            {
                return null;
            }
            if (ActionMenuItemViewClass == null)
            {
                return null;
            }

            if (ActionMenuItemViewConstructor == null)
            {
                try
                {
                    ActionMenuItemViewConstructor = ActionMenuItemViewClass.GetConstructor(Java.Lang.Class.FromType(typeof(Context)), Java.Lang.Class.FromType(typeof(IAttributeSet)));
                }
                catch (Java.Lang.SecurityException)
                {
                    return null;
                }
                catch (Java.Lang.NoSuchMethodException)
                {
                    return null;
                }
            }

            if (ActionMenuItemViewConstructor == null)
            {
                return null;
            }

            try
            {
                var args = new Java.Lang.Object[] { context, (Java.Lang.Object)attrs };
                view = (AView)ActionMenuItemViewConstructor.NewInstance(args);
            }
            catch (Java.Lang.IllegalArgumentException)
            {
                return null;
            }
            catch (Java.Lang.InstantiationException)
            {
                return null;
            }
            catch (Java.Lang.IllegalAccessException)
            {
                return null;
            }
            catch (Java.Lang.Reflect.InvocationTargetException)
            {
                return null;
            }

            if (view == null)
            {
                return null;
            }


            // Posted to the handler because the item's text and children are set only after
            // inflation finishes; reading them here would see empty values.
            new Handler().Post(() =>
            {
                try
                {
                    if (view is LinearLayout)
                    {
                        var layout = (LinearLayout)view;
                        for (int i = 0; i < layout.ChildCount; i++)
                        {
                            var button = layout.GetChildAt(i) as Android.Widget.Button;
                            if (button != null)
                            {
                                var s = button.Text;
                                if (!string.IsNullOrEmpty(s) && s.Length == 1)
                                {
                                    button.SetTypeface(Typeface, TypefaceStyle.Normal);
                                }
                            }
                        }
                    }
                    else if (view is TextView)
                    {
                        var textView = (TextView)view;
                        var textSize = textView.TextSize;
                        var actionBar = this.FindViewById<Toolbar>(Resource.Id.toolbar);

                        // Copies size and color from the toolbar's TextView children. When several
                        // match, the last one wins.
                        for (int i = 0; i < actionBar.ChildCount; i++)
                        {
                            var child = actionBar.GetChildAt(i) as TextView;
                            if (child != null)
                            {
                                textSize = child.TextSize;
                                textView.SetTextColor(child.TextColors);
                            }
                        }
                        var s = textView.Text;
                        if (s.ToLower() == "apply")
                        {
                            textView.Id = Resource.Id.tv_apply_btn;
                            // Apply starts disabled and grey only when filter settings exist and
                            // hold no document labels; null settings leave it enabled.
                            if (App.FilterSettings != null && App.FilterSettings.DocumentLabel.Count == 0)
                            {
                                textView.Enabled = false;
                                textView.SetTextColor(Android.Graphics.Color.Gray);
                            }
                        }
                        else if (s.ToLower() == "back")
                        {
                            textView.Id = Resource.Id.tv_back_btn;
                        }
                        else if (s == "\uF0B0")
                        {
                            textView.Id = Resource.Id.tv_filter_btn;
                        }
                        // Items whose text is a single character are treated as icon glyphs and
                        // drawn with the icon font, sized to match the other toolbar text.
                        if (!string.IsNullOrEmpty(s) && s.Length == 1)
                        {
                            textView.SetTextSize(Android.Util.ComplexUnitType.Px, textSize);
                            textView.SetTypeface(Typeface, TypefaceStyle.Normal);
                        }
                    }
                }

                catch (Java.Lang.ClassCastException)
                { }
            });

            return view;
        }
    }
}
