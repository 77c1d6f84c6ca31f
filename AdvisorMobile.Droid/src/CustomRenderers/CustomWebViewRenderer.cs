/*
 * Hosts the portal's pages in an Android WebView and links them to native fingerprint and
 * remember-me sign-in. The renderer builds the WebView once, registers a JSBridge under the name
 * jsBridge and loads the element's mobile URL. The nested WebViewClient records the current page,
 * keeps selected cookies, drives the shared progress spinner and injects JavaScript helper
 * functions after each load. Page scripts call the bridge's exported methods, which read and write
 * shared preferences and App.Settings and ask the page for field values through
 * EvaluateJavascript, whose results return in OnReceiveValue. Navigation out of the login flow
 * happens only once both LoginSuccess and TouchIdSuccess are true.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Fingerprints;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Webkit;
using AdvisorMobile.Droid;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Java.Interop;
using Android.Graphics;
using Android.Views;

[assembly: Xamarin.Forms.ExportRenderer(typeof(AdvisorMobile.Views.CustomWebView), typeof(AdvisorMobile.Droid.CustomRenderers.CustomWebViewRenderer))]

namespace AdvisorMobile.Droid.CustomRenderers
{/// <summary>
/// Custom webview renderer for android
/// </summary>
    public class CustomWebViewRenderer : ViewRenderer<AdvisorMobile.Views.CustomWebView, Android.Webkit.WebView>
    {
        /// <summary>
        /// Static so the client and bridge can reach the view without a renderer reference. It is
        /// replaced each time a renderer creates its native control, and bridge methods read its
        /// Context for preferences and system services.
        /// </summary>
        public static Android.Webkit.WebView webView;
        /// <summary>
        /// Assigned by the AdvisorMobileWebViewClient constructor, not by the renderer itself.
        /// </summary>
        private static CustomWebViewRenderer webViewRenderer;
        /// <summary>
        /// Injected after a MobileViewAsClient.aspx page finishes. It lets the page call
        /// invokeViewAsClientAction, which forwards the landing page to the bridge's viewAsClient
        /// export.
        /// </summary>
        private const string javaScriptViewAsClientFunction = "function invokeViewAsClientAction(landingPage){jsBridge.viewAsClient(landingPage);}";
        /// <summary>
        /// Page-callable wrappers for the remember-me and fingerprint enroll exports. They are
        /// injected right after the first LoadUrl and again after a LoginMobileSuccessful page
        /// finishes. Each passes an empty string because the exported methods take a string
        /// argument that they ignore.
        /// </summary>
        private static readonly string javaScriptEnrollFunctions = "function invokeRememberMeEnrollAction(){jsBridge.rememberMeAction(''); }" +
                                        " function invokeTouchIdEnrollAction(){jsBridge.touchIdEnroll(''); } ";
        /// <summary>
        /// Runs after every page except the view-as-client page. It starts the touchIdCheck
        /// handshake first. If non-empty hidden hdToken and hdLandingUrl fields are present, it
        /// reports them as JSON to loginSuccess; otherwise, on /Login.aspx, it passes the query
        /// string to loadTouchIdLogin. It also binds the fingerprint prompt click and defines the
        /// unenroll and login-click wrappers. The script uses jQuery's $, so the page must have
        /// loaded it.
        /// </summary>
        private static readonly string javaScriptLoginFunctions = "jsBridge.touchIdCheck('');" +
                                        "if($('#hdToken') && $('#hdToken').val() &&  $('#hdToken').val()!=='' && $('#hdLandingUrl') && $('#hdLandingUrl').val() && $('#hdLandingUrl').val()!==''){ " +
                                                                            "jsBridge.loginSuccess(JSON.stringify({'url' : $('#hdLandingUrl').val(), 'authorizationToken' : $('#hdToken').val()}));" +
                                                                            "}else{" +
                                                                                "if(window.location.pathname==='/Login.aspx'){jsBridge.loadTouchIdLogin(window.location.search); }}" +
                                        " $('#touchIdSigninPrompt').click(function(){jsBridge.isReturnForTouchIdPrompt('');});" +
                                        " function invokeRememberMeUnenrollAction(){jsBridge.unenrollRememberMeAction(''); } function invokeTouchIdUnenrollAction(){ jsBridge.unenrollTouchIdAction('');}" +
                                        " function invokeLoginClickAction(data){ jsBridge.loginButtonClick(data);}";
        /// <summary>
        /// Recreated whenever a new element is attached; the page reaches it under the name
        /// jsBridge.
        /// </summary>
        public static JSBridge jsBridge;
        /// <summary>
        /// Points at the new element when the native control is built and at the old element during
        /// teardown.
        /// </summary>
        public static AdvisorMobile.Views.CustomWebView customWebView;
        // The page the web view's main frame shows; only the portal's own pages may use the bridge.
        private static string pageUrl = "";
        /// <summary>
        /// Destroys the WebView when the view leaves the window, but only if it has a URL and that
        /// URL does not contain login.aspx in any letter case. Otherwise the view is kept alive.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            // Found by the id assigned in OnElementChanged, so a view without that id is left
            // alone.
            Android.Webkit.WebView advisorWebView = FindViewById<Android.Webkit.WebView>(AdvisorMobile.Droid.Resource.Id.advisorWebView);
            if (advisorWebView != null)
            {
                if (advisorWebView.Url != null && !advisorWebView.Url.ToLower().Contains("login.aspx"))
                {
                    // Detaches child views first, then releases the WebView's native resources;
                    // the static webView field is not cleared.
                    advisorWebView.RemoveAllViews();
                    advisorWebView.Destroy();
                }
            }
            base.OnDetachedFromWindow();
        }
        /// <summary>
        /// Invoked after any content change
        /// </summary>
        /// <param name="e"></param>
        protected override void OnElementChanged(ElementChangedEventArgs<AdvisorMobile.Views.CustomWebView> e)
        {
            // The base call comes first so Element and Control reflect the new element before the
            // setup below.
            base.OnElementChanged(e);

            // The spinner is created once and shared through GlobalVariables, so later renderers
            // reuse it. Because it is not cancelable, only the Dismiss calls in the client and
            // bridge close it.
            if (GlobalVariables.progress == null)
            {
                GlobalVariables.progress = new Android.App.ProgressDialog(Xamarin.Forms.Forms.Context);
                GlobalVariables.progress.Indeterminate = true;
                GlobalVariables.progress.SetProgressStyle(Android.App.ProgressDialogStyle.Spinner);
                GlobalVariables.progress.SetMessage("Loading in Progress...");
                GlobalVariables.progress.SetCancelable(false);
            }

            // After a sign-out, both the saved cookie list and the WebView cookie store are
            // emptied, so the next page load starts without the old session.
            if (App.IsLoggedOut)
            {
                App.cookies = new List<KeyValuePair<string, string>>();
                clearCookies();
            }
            // Control is null only the first time for this renderer. The native WebView, its
            // client and its settings are created once and kept across element changes.
            if (Control == null)
            {
                webView = new Android.Webkit.WebView(Xamarin.Forms.Forms.Context);
                webView.Id = Resource.Id.advisorWebView;
                // Passing this makes the client's constructor store the renderer in the static
                // webViewRenderer.
                webView.SetWebViewClient(new AdvisorMobileWebViewClient(this));

                customWebView = Element;

                // The wide viewport honours the page's viewport meta tag, and overview mode stays
                // off so pages are not zoomed out to fit. JavaScript must be enabled for the
                // injected functions and the bridge to work.
                webView.Settings.UseWideViewPort = true;
                webView.Settings.LoadWithOverviewMode = false;
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                SetNativeControl(webView);
            }
            // On replacement or teardown, the bridge is unregistered from the control before
            // Cleanup runs on the old element; customWebView is left pointing at that old element.
            if (e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("jsBridge");
                customWebView = e.OldElement;
                customWebView.Cleanup();
            }
            if (e.NewElement != null)
            {
                // A fresh bridge is made per new element. Its constructor reads webView.Context,
                // so webView must already be set, which the Control == null block above ensures.
                jsBridge = new JSBridge(this);
                Control.AddJavascriptInterface(jsBridge, "jsBridge");
                // FromPortal later checks page URLs against the prefix returned by MobileUri(""),
                // so pages loaded through MobileUri pass that check.
                Control.LoadUrl(App.Settings.MobileUri(Element.Uri));
                // Issued right after the page request; the client injects its own scripts again
                // from OnPageFinished.
                InjectJavascript(javaScriptEnrollFunctions);
            }
        }
        /// <summary>
        /// Public and static, so sign-out code can call it without a renderer. The null callback
        /// means no completion notice is received. Flush persists the emptied store.
        /// </summary>
        public static void clearCookies()
        {
            CookieManager.Instance.RemoveAllCookies(null);
            CookieManager.Instance.Flush();
        }
        /// <summary>
        /// Function to invoked the javascript
        /// </summary>
        /// <param name="javascript"></param>
        private void InjectJavascript(string javascript)
        {
            // Nothing is injected before a native control exists.
            if (Control != null)
            {
                // Uses the javascript: URL scheme rather than EvaluateJavascript, so no result
                // comes back.
                Control.LoadUrl(string.Format("javascript: {0}", javascript));
            }

        }
        /// <summary>
        /// Custom webview client for android
        /// </summary>
        internal class AdvisorMobileWebViewClient : WebViewClient
        {
            /// <summary>
            /// Set when a LoginMobileSuccessful navigation is intercepted. It keeps the spinner up
            /// through that page's finish and makes OnPageFinished inject the enroll functions
            /// once, after which the flag is reset.
            /// </summary>
            private bool isLoginPage = false;
            /// <summary>
            /// Stores the renderer in the outer class's static field rather than in an instance
            /// field.
            /// </summary>
            public AdvisorMobileWebViewClient(CustomWebViewRenderer renderer)
            {
                webViewRenderer = renderer;
            }

            /// <summary>
            /// Special schemes are handed to other apps, and true is returned so the WebView never
            /// tries to load them. Every other URL, including LoginMobileSuccessful, falls through
            /// to the base behaviour and loads normally.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
            {
                // When logged out, the spinner and flag are skipped, so the finish handler
                // dismisses the spinner as usual.
                if (url.Contains("LoginMobileSuccessful"))
                {
                    if (!App.IsLoggedOut)
                    {
                        isLoginPage = true;
                        // Posting to the view's queue runs Show on the UI thread.
                        view.Post(() =>
                        {
                            GlobalVariables.progress.Show();
                        });
                    }
                }
                else if (url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
                {
                    Intent emailIntent = new Intent(Intent.ActionSend, Android.Net.Uri.Parse(url));
                    emailIntent.PutExtra(Intent.ExtraEmail, new string[] { url.Split(':')[1] });
                    emailIntent.SetType("message/rfc822");
                    // The intent is started only if some activity can handle it; otherwise the
                    // link is consumed with no visible effect.
                    if (ActivityExists(view, emailIntent))
                    {
                        view.Context.StartActivity(emailIntent);
                    }
                    return true;
                }
                else if (url.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
                {
                    Intent callIntent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse(url));
                    if (ActivityExists(view, callIntent))
                    {
                        view.Context.StartActivity(callIntent);
                    }
                    return true;
                }
                else if (url.StartsWith("geo:", StringComparison.OrdinalIgnoreCase))
                {
                    Intent mapIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                    if (ActivityExists(view, mapIntent))
                    {
                        view.Context.StartActivity(mapIntent);
                    }
                    return true;
                }
                else if (url.StartsWith("httpext:", StringComparison.OrdinalIgnoreCase) || url.StartsWith("httpsext:", StringComparison.OrdinalIgnoreCase))
                {
                    url = url.Replace("ext:", ":");
                    Intent externalIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                    if (ActivityExists(view, externalIntent))
                    {
                        view.Context.StartActivity(externalIntent);
                    }
                    return true;
                }
                return base.ShouldOverrideUrlLoading(view, url);
            }
            /// <summary>
            /// MatchDefaultOnly limits the query to activities that accept the default category,
            /// which implicit StartActivity calls require.
            /// </summary>
            private bool ActivityExists(Android.Webkit.WebView webView, Intent intent)
            {
                return webView.Context.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly).Count > 0;
            }


            /// <summary>
            /// Runs at the start of each main-frame load. It records the URL for the bridge's
            /// origin check, harvests cookies, restores a saved dfaCookie if the store lacks one,
            /// and shows the spinner.
            /// </summary>
            public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
            {
                // Set before the page's scripts can run, so every bridge call from this page is
                // checked against it.
                pageUrl = url;
                // Uses the static view's context, so webView must exist while the client is
                // active.
                var prefs = PreferenceManager.GetDefaultSharedPreferences(CustomWebViewRenderer.webView.Context);
                //Get the current cookies
                String cookies = CookieManager.Instance.GetCookie(url);
                if (cookies != null && cookies != "")
                {
                    // The cookie string looks like a=1; b=2, so entries after the first keep a
                    // leading space in their name. Splitting on '=' with a count of 2 keeps values
                    // that contain '=' whole: X=a=b gives name X and value a=b. An entry without
                    // '=' gets an empty value.
                    String[] passedCookies = cookies.Split(';');
                    for (int i = 0; i < passedCookies.Length; i++)
                    {
                        String[] cookieParts = passedCookies[i].Split(new char[] { '=' }, 2);
                        KeyValuePair<string, string> reqCookie = new KeyValuePair<string, string>(cookieParts[0], cookieParts.Length > 1 ? cookieParts[1] : "");
                        // Only entries whose text contains ASP are kept in App.cookies, and an
                        // identical name and value pair is added only once.
                        if (passedCookies[i].Contains("ASP"))
                        {
                            if (!App.cookies.Contains(reqCookie))
                            {
                                App.cookies.Add(reqCookie);
                            }
                        }
                        // The raw entry text is saved under dfaCookie so it can be restored later.
                        // Remove plus Commit clears the old value synchronously before Put and
                        // Apply store the new one.
                        if (passedCookies[i].ToLower().Contains("dfacookie"))
                        {
                            ISharedPreferencesEditor editor = prefs.Edit();
                            editor.Remove("dfaCookie");
                            editor.Commit();
                            editor.PutString("dfaCookie", passedCookies[i]);
                            editor.Apply();
                        }
                    }
                }

                // If the store has no dfaCookie, for example after clearCookies on sign-out, the
                // saved entry is set again for this URL. This lets that cookie outlive sign-outs.
                if (cookies == null || !cookies.ToLower().Contains("dfacookie"))
                {
                    var dfaCookie = prefs.GetString("dfaCookie", null);
                    if (dfaCookie != null && dfaCookie.ToLower().Contains("dfacookie"))
                    {
                        CookieManager.Instance.SetCookie(url, dfaCookie);
                    }
                }

                // LoginMobileSuccessful pages get their spinner from ShouldOverrideUrlLoading
                // instead, and only when not logged out.
                if (!url.Contains("LoginMobileSuccessful"))
                {
                    view.Post(() =>
                    {
                        if (GlobalVariables.progress != null)
                        {
                            GlobalVariables.progress.Show();
                        }
                    });
                }
                base.OnPageStarted(view, url, favicon);
            }
            /// <summary>
            /// Only forwards to the base implementation.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
            }
            /// <summary>
            /// Injects the view-as-client function on MobileViewAsClient.aspx pages and the login
            /// script on every other page, so touchIdCheck runs after each such load.
            /// </summary>
            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);
                if (url.Contains("MobileViewAsClient.aspx"))
                {
                    view.LoadUrl(string.Format("javascript: {0}", CustomWebViewRenderer.javaScriptViewAsClientFunction));
                }
                else
                {
                    view.LoadUrl(string.Format("javascript: {0}", CustomWebViewRenderer.javaScriptLoginFunctions));
                }

                // On normal pages the spinner is dismissed. The dismissal is queued both through
                // the view and through the Xamarin.Forms main thread, so it runs twice on the UI
                // thread.
                if (!isLoginPage)
                {
                    if (GlobalVariables.progress != null)
                    {
                        view.Post(() =>
                        {
                            GlobalVariables.progress.Dismiss();
                        });
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            GlobalVariables.progress.Dismiss();
                        });
                    }
                }
                else
                {
                    // After a LoginMobileSuccessful page the spinner is not dismissed here; the
                    // flag is reset and the enroll functions are injected into that page.
                    isLoginPage = false;
                    view.LoadUrl(string.Format("javascript: {0}", CustomWebViewRenderer.javaScriptEnrollFunctions));
                }
            }
        }
        /// <summary>
        /// Callback methods from webview(JS)
        /// </summary>
        public class JSBridge : Java.Lang.Object, IValueCallback
        {
            /// <summary>
            /// Weak, so the bridge does not keep the renderer alive; each use checks TryGetTarget
            /// first.
            /// </summary>
            private readonly WeakReference<CustomWebViewRenderer> customWebViewRenderer;
            /// <summary>
            /// If this is null, expressions like fingerprintManager?.IsHardwareDetected == false
            /// evaluate to false, so the hardware and enrollment checks pass rather than fail.
            /// </summary>
            private FingerprintManager fingerprintManager;
            /// <summary>
            /// Together with _touchIdSuccess this forms a two-flag gate: Redirect navigates only
            /// when both are true.
            /// </summary>
            private bool _loginSuccess = false;
            private bool _touchIdSuccess = false;
            /// <summary>
            /// These three flags tell OnReceiveValue which EvaluateJavascript request a result
            /// belongs to. Each is set before its request and cleared when its result is handled,
            /// and they are checked in declaration order with the first set flag winning.
            /// </summary>
            private bool isReturnForTouchIdSetup = false;
            private bool isReturnForLoginClick = false;
            private bool isReturnForTouchIdPrompt = false;
            /// <summary>
            /// Requires CustomWebViewRenderer.webView to be set already, since it reads that view's
            /// context.
            /// </summary>
            public JSBridge(CustomWebViewRenderer renderer)
            {
                fingerprintManager = (FingerprintManager)CustomWebViewRenderer.webView.Context.GetSystemService(Context.FingerprintService);
                customWebViewRenderer = new WeakReference<CustomWebViewRenderer>(renderer);
                // With Cancelable false, the back button and outside touches do not close the
                // fingerprint dialog.
                fingerprintDialog.Cancelable = false;
            }
            /// <summary>
            /// Created once per bridge and reused; CreateFingerprint reshows its Dialog when one
            /// already exists.
            /// </summary>
            FingerprintAuthenticationDialogFragment fingerprintDialog = new FingerprintAuthenticationDialogFragment();
            /// <summary>
            /// Taken from MainActivity.activity when the bridge is constructed.
            /// </summary>
            Android.App.FragmentManager fragmentManager = MainActivity.activity.FragmentManager;
            /// <summary>
            /// The landing URL that Redirect hands to LoginSucceeded; it is set by loginSuccess and
            /// viewAsClient.
            /// </summary>
            String url = "";
            /// <summary>
            /// Passes the status string straight on; CheckFingerPrintResult acts on Success, Cancel
            /// and Error and treats anything else as a plain close.
            /// </summary>
            public void OnDismissDialog(string message)
            {
                CheckFingerPrintResult(message);
            }
            /// <summary>
            /// Every assignment, including false, calls Redirect.
            /// </summary>
            public bool LoginSuccess
            {
                get { return _loginSuccess; }
                set
                {
                    _loginSuccess = value;
                    Redirect();
                }
            }
            public bool TouchIdSuccess
            {
                get { return _touchIdSuccess; }
                set
                {
                    _touchIdSuccess = value;
                    Redirect();
                }
            }
            /// <summary>
            /// Invoked after sucessful execution of the javascript
            /// </summary>
            /// <param name="result"></param>
            public void OnReceiveValue(Java.Lang.Object result)
            {

                // EvaluateJavascript delivers its result as JSON text, so the page's string
                // touchIdNotTrue arrives wrapped in double quotes. That result means the page has
                // no active hdTouchIdSetup field, so fingerprint setup is skipped and the gate
                // opens. Any other result leaves the decision to setupTouchIdAction.
                if (isReturnForTouchIdSetup)
                {
                    isReturnForTouchIdSetup = false;
                    if (result != null && result.ToString() == "\"touchIdNotTrue\"")
                    {
                        TouchIdSuccess = true;
                    }
                    return;
                }
                // The result is the object built in InvokeLoginButtonClick. Its fields are copied
                // into App.Settings, where loginSuccess and fingerprint enrollment later read
                // them.
                if (isReturnForLoginClick)
                {
                    isReturnForLoginClick = false;
                    var jsonObject = JObject.Parse(result.ToString());
                    App.Settings.Username = jsonObject["username"].ToString();
                    App.Settings.Password = jsonObject["password"].ToString();
                    // The portal code is read only for the standard application; otherwise
                    // App.Settings.PortalCode keeps its value.
                    if (App.Settings.Application == "standard")
                    {
                        App.Settings.PortalCode = jsonObject["portalCode"].ToString();
                    }
                    return;
                }
                if (isReturnForTouchIdPrompt)
                {
                    isReturnForTouchIdPrompt = false;
                    // A non-empty result is compared case-insensitively with the stored user name
                    // and portal code, and a different user gets an alert instead of a prompt. For
                    // a non-standard application both sides of the portal-code test are
                    // App.Settings.PortalCode, so only the user name decides.
                    if (result != null && result.ToString() != "")
                    {
                        var jsonObject = JObject.Parse(result.ToString());
                        string userName = jsonObject["username"].ToString();
                        string portalCode = App.Settings.PortalCode;
                        if (App.Settings.Application == "standard")
                        {
                            portalCode = jsonObject["portalCode"].ToString();
                        }
                        if (userName.ToLower() != App.Settings.Username.ToLower() || portalCode.ToLower() != App.Settings.PortalCode.ToLower())
                        {
                            AlertBoxDisplayOK(AndroidStrings.signIn, AndroidStrings.unauthorizedNewUser);
                            return;
                        }
                        else
                        {
                            // Shows the fingerprint dialog through the main thread.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                CreateFingerprint("Enter Fingerprint");
                            });
                        }
                    }
                    else
                    {
                        // An empty result still shows the prompt, without the user check.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            CreateFingerprint("Enter Fingerprint");
                        });
                    }
                    return;
                }
            }
            /// <summary>
            /// Checking the fingerprint status
            /// </summary>
            /// <param name="fingerPrintStatus"></param>
            private void CheckFingerPrintResult(string fingerPrintStatus)
            {
                // On the first Success, with loginTouchIdEnabled false, fingerprint login is
                // enabled and the current App.Settings credentials are saved. On later successes
                // the saved credentials are filled into the login form and the sign-in button is
                // clicked. In both cases TouchIdSuccess becomes true, which may complete the
                // redirect.
                if (fingerPrintStatus == "Success")
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        GlobalVariables.progress.Show();
                    });

                    ISharedPreferences sharedPrefs = PreferenceManager.GetDefaultSharedPreferences(CustomWebViewRenderer.webView.Context);
                    bool isEnabled = sharedPrefs.GetBoolean("loginTouchIdEnabled", false);
                    AccountStoreHelper accountStoreHelper = new AccountStoreHelper();
                    if (isEnabled != true)
                    {
                        ISharedPreferencesEditor editor = sharedPrefs.Edit();
                        editor.PutBoolean("loginTouchIdEnabled", true);
                        editor.Apply();
                        accountStoreHelper.SaveCredentials(App.Settings.Username, App.Settings.Password);
                    }
                    else
                    {
                        App.Settings.Username = accountStoreHelper.UserName;
                        App.Settings.Password = accountStoreHelper.Password;
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            // JsonConvert.ToString with a single-quote delimiter produces a
                            // single-quoted JavaScript literal with embedded quotes escaped, so
                            // O'Neil becomes 'O\'Neil'.
                            CustomWebViewRenderer.webView.EvaluateJavascript("(function(){ $('#UserLogin_UserName').val(" + JsonConvert.ToString(App.Settings.Username, '\'') + "); $('#UserLogin_Password').val(" + JsonConvert.ToString(App.Settings.Password, '\'') + "); $('#UserLogin_LoginButton').click();})()", null);
                        });
                    }
                    TouchIdSuccess = true;
                }
                else if (fingerPrintStatus == "Cancel")
                {
                    TouchIdSuccess = true;
                }
                else if (fingerPrintStatus == "Error")
                {
                    // The alert names the user. The fingerprint sign-in area is hidden only while
                    // no login has succeeded, and the gate is opened so a pending login is not
                    // held back.
                    AlertBoxDisplayOK("Fingerprint Authentication Error", AndroidStrings.fingerprintAuthenticationError1 + App.Settings.Username + AndroidStrings.fingerprintAuthenticationError2);
                    if (LoginSuccess == false)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            CustomWebViewRenderer.webView.EvaluateJavascript("(function(){$('#divSignInWithTouchId').hide();})()", null);
                        });
                    }
                    TouchIdSuccess = true;
                }
                else
                {
                    // Any other status only closes the spinner and leaves TouchIdSuccess
                    // unchanged.
                    if (GlobalVariables.progress != null)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            GlobalVariables.progress.Dismiss();
                        });
                    }
                }

            }
            /// <summary>
            /// Invokes the message box
            /// </summary>
            /// <param name="title"></param>
            /// <param name="message"></param>
            private void AlertBoxDisplayOK(string title, string message)
            {
                // Builds a one-button dialog on the web view's context; the Ok handler only
                // dismisses it.
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(CustomWebViewRenderer.webView.Context);
                alert.SetTitle(title);
                alert.SetMessage(message);
                alert.SetPositiveButton("Ok", (senderAlert, args) =>
                {
                    var s = senderAlert as Android.App.AlertDialog;
                    s.Dismiss();
                });
                var dialog = alert.Create();
                dialog.Show();
            }
            /// <summary>
            /// Function to check the availability of hardware, added and exiting fingerprint status
            /// </summary>
            private Boolean CheckForFingerPrintStatus()
            {
                // Missing hardware returns false without an alert. A lock screen that is not
                // secure, or no enrolled fingerprints, returns false after queuing an alert. Only
                // when all checks pass does it return true.
                if (fingerprintManager?.IsHardwareDetected == false)
                {
                    return false;
                }

                KeyguardManager keyguardManager =
                        (KeyguardManager)CustomWebViewRenderer.webView.Context.GetSystemService(Context.KeyguardService);

                // The bridge's methods run off the main thread, so the alerts are shown on it.
                if (keyguardManager.IsKeyguardSecure == false)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        AlertBoxDisplayOK(AndroidStrings.signIn, AndroidStrings.addLoginPin);
                    });
                    return false;
                }
                if (fingerprintManager?.HasEnrolledFingerprints == false)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        AlertBoxDisplayOK(AndroidStrings.signIn, AndroidStrings.addFingerprint);
                    });
                    return false;
                }
                return true;
            }
            /// <summary>
            /// Only the portal's own pages may call the bridge; a page from another origin that the
            /// web view shows gets nothing done.
            /// </summary>
            private static bool FromPortal()
            {
                // A case-insensitive prefix test: a pageUrl equal to the base plus Login.aspx
                // passes in any letter case, while a URL that does not start with the base fails.
                return pageUrl.StartsWith(App.Settings.MobileUri(""), StringComparison.OrdinalIgnoreCase);
            }
            /// <summary>
            /// Webview login success callback
            /// </summary>
            /// <param name="data"></param>
            [JavascriptInterface][Export("loginSuccess")] 
            public void InvokeLoginSucceeded(string data)
            {
                // Every exported method begins with this check and returns at once when the
                // current page is not from the portal.
                if (!FromPortal())
                {
                    return;
                }
                // Resetting to false first runs Redirect with the gate closed. LoginSuccess is set
                // true at the end, and Redirect then navigates only if TouchIdSuccess is already
                // true. If the JSON lacks url or authorizationToken, the lookup throws and
                // LoginSuccess stays false.
                LoginSuccess = false;
                var jsonObject = JObject.Parse(data);
                url = jsonObject["url"].ToString();
                App.AuthorizationToken = jsonObject["authorizationToken"].ToString();
                // Preferences are updated only when both values are non-empty; LoginSuccess is set
                // true either way.
                if (url != "" && App.AuthorizationToken != "")
                {
                    ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(CustomWebViewRenderer.webView.Context);
                    ISharedPreferencesEditor editor = prefs.Edit();
                    // Without remember-me enrollment, both switches are turned off for the next
                    // login page and any stored remember-me data is wiped. The Put calls here take
                    // effect through a later Apply on the same editor.
                    if (!App.Settings.RememberMeEnroll)
                    {
                        editor.PutBoolean("TurnOffRememberMeButton", true);
                        editor.PutBoolean("TurnOffTouchIdButton", true);
                        UnEnrollRememberMe();
                    }
                    else
                    {
                        editor.Remove("TurnOffRememberMeButton");
                        // A user or portal code different from the stored one wipes the old
                        // remember-me data and fingerprint credentials. Apply updates the
                        // in-memory preferences at once, so the GetBoolean below reads false and
                        // stores the new user.
                        if (App.Settings.Username.ToLower() != prefs.GetString("advisorMobileUserName", "").ToLower()
                                || App.Settings.PortalCode.ToLower() != prefs.GetString("advisorMobilePortalCode", "").ToLower())
                        {
                            UnEnrollRememberMe();
                        }
                        if (prefs.GetBoolean("loginRememberMeEnabled", false) != true)
                        {
                            editor.PutBoolean("loginRememberMeEnabled", true);
                            editor.PutString("advisorMobileUserName", App.Settings.Username);
                            editor.PutString("advisorMobilePortalCode", App.Settings.PortalCode);
                            editor.Apply();
                        }
                    }

                    // Without fingerprint enrollment the switch is turned off, any saved
                    // credentials are dropped and the enabled flag is removed.
                    if (!App.Settings.TouchIdEnroll)
                    {
                        editor.PutBoolean("TurnOffTouchIdButton", true);
                        bool isEnabled = prefs.GetBoolean("loginTouchIdEnabled", false);
                        if (isEnabled)
                        {
                            AccountStoreHelper accountStoreHelper = new AccountStoreHelper();
                            accountStoreHelper.RemoveCredentials();
                        }
                        editor.Remove("loginTouchIdEnabled");
                        editor.Apply();
                    }
                    else
                    {
                        editor.Remove("TurnOffRememberMeButton");
                        editor.Remove("TurnOffTouchIdButton");
                        editor.Apply();
                        // For the same user, a saved password that differs from the one just used
                        // causes the saved credentials to be removed and fingerprint login to be
                        // turned off until the user enrolls again.
                        if (App.Settings.Username.ToLower() == prefs.GetString("advisorMobileUserName", "").ToLower())
                        {
                            AccountStoreHelper accountStoreHelper = new AccountStoreHelper();
                            if (accountStoreHelper.Password != null && accountStoreHelper.Password != App.Settings.Password)
                            {
                                accountStoreHelper.RemoveCredentials();
                                editor.Remove("loginTouchIdEnabled");
                                editor.Apply();
                            }
                        }
                    }
                }
                // Sets the second gate flag; navigation happens here only if TouchIdSuccess is
                // already true.
                LoginSuccess = true;
            }
            /// <summary>
            /// Function to un enroll the user from remember me functionality
            /// </summary>

            private void UnEnrollRememberMe()
            {
                // Acts only if remember-me was enabled. It then removes the stored name, portal
                // code and fingerprint flag, plus the saved credentials if fingerprint login was
                // on. The TurnOff flags are left to the caller.
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(CustomWebViewRenderer.webView.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                if (prefs.GetBoolean("loginRememberMeEnabled", false))
                {
                    editor.Remove("loginRememberMeEnabled");
                    editor.Remove("advisorMobileUserName");
                    editor.Remove("advisorMobilePortalCode");
                    bool isEnabled = prefs.GetBoolean("loginTouchIdEnabled", false);
                    if (isEnabled)
                    {
                        AccountStoreHelper accountStoreHelper = new AccountStoreHelper();
                        accountStoreHelper.RemoveCredentials();
                    }
                    editor.Remove("loginTouchIdEnabled");
                    editor.Apply();
                }
            }
            /// <summary>
            /// Invoked on page load to check the touch id setup
            /// </summary>
            /// <param name="data"></param>

            [JavascriptInterface][Export("touchIdCheck")] 
            public void InvokeTouchIdCheck(string data)
            {
                // The login script calls this at the start of each page. It closes the fingerprint
                // gate, marks the pending result, and asks the page whether hdTouchIdSetup is
                // 'true'. If so, the page calls setupTouchIdAction; otherwise it returns
                // touchIdNotTrue, which opens the gate in OnReceiveValue. The script runs through
                // the main thread.
                if (!FromPortal())
                {
                    return;
                }
                TouchIdSuccess = false;
                isReturnForTouchIdSetup = true;
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    CustomWebViewRenderer.webView.EvaluateJavascript("(function(){if (document.getElementById('hdTouchIdSetup') && document.getElementById('hdTouchIdSetup').value === 'true'){ " +
                                                                                        "jsBridge.setupTouchIdAction('');" + "  }else{ return 'touchIdNotTrue'}})()", this);
                });
            }
            /// <summary>
            /// Function to show the touchid button click
            /// </summary>
            /// <param name="data"></param>
            [JavascriptInterface][Export("setupTouchIdAction")] 
            public void InvokeSetupTouchIdAction(string data)
            {
                if (!FromPortal())
                {
                    return;
                }
                // The gate opens directly unless four conditions hold: the user chose enrollment,
                // fingerprints are not globally disabled, the device checks pass, and fingerprint
                // login is not yet on. Only then is the enroll dialog shown, and the gate waits
                // for CheckFingerPrintResult. Because of &&, CheckForFingerPrintStatus and its
                // alerts run only when FingerPrintDisabled is not true.
                if (App.Settings.TouchIdEnroll)
                {
                    if (GlobalVariables.FingerPrintDisabled != true && CheckForFingerPrintStatus())
                    {
                        ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(CustomWebViewRenderer.webView.Context);
                        bool isEnabled = prefs.GetBoolean("loginTouchIdEnabled", false);
                        if (isEnabled != true)
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                CreateFingerprint("Enroll Fingerprint");
                            });
                        }
                        else
                        {
                            TouchIdSuccess = true;
                        }
                    }
                    else
                    {
                        TouchIdSuccess = true;
                    }
                }
                else
                {
                    TouchIdSuccess = true;
                }
            }
            /// <summary>
            /// Invoke when user press the enroll buttons
            /// </summary>
            /// <param name="data"></param>

            [JavascriptInterface][Export("touchIdEnroll")] 
            public void InvokeTouchIdEnrollAction(string data)
            {
                if (!FromPortal())
                {
                    return;
                }
                // Enrolling in fingerprint login also enrolls in remember-me; both choices are
                // acted on when loginSuccess runs.
                App.Settings.TouchIdEnroll = true;
                App.Settings.RememberMeEnroll = true;


            }

            [JavascriptInterface][Export("rememberMeAction")] 
            public void InvokeRememberMeAction(string data)
            {
                if (!FromPortal())
                {
                    return;
                }
                // Sets remember-me only and leaves fingerprint enrollment unchanged.
                App.Settings.RememberMeEnroll = true;
            }

            [JavascriptInterface][Export("unenrollRememberMeAction")] 
            public void InvokeUnenrollRememberMeAction(string data)
            {
                if (!FromPortal())
                {
                    return;
                }
                // Unenrolling from remember-me also drops fingerprint enrollment, mirroring the
                // pairing in touchIdEnroll.
                App.Settings.RememberMeEnroll = false;
                App.Settings.TouchIdEnroll = false;
            }

            [JavascriptInterface][Export("unenrollTouchIdAction")] 
            public void InvokeUnenrollTouchIdAction(string data)
            {
                if (!FromPortal())
                {
                    return;
                }
                // Clears fingerprint enrollment only; remember-me stays as it was.
                App.Settings.TouchIdEnroll = false;
            }
            /// <summary>
            /// Invoke when clicking on the login button
            /// </summary>
            /// <param name="data"></param>
            [JavascriptInterface][Export("loginButtonClick")] 
            public void InvokeLoginButtonClick(string data)
            {
                if (!FromPortal())
                {
                    return;
                }
                // The renderer is only checked for being alive. The script returns the user name,
                // password and portal code fields as an object, which OnReceiveValue handles.
                CustomWebViewRenderer renderer;
                if (customWebViewRenderer != null && customWebViewRenderer.TryGetTarget(out renderer))
                {
                    isReturnForLoginClick = true;
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        CustomWebViewRenderer.webView.EvaluateJavascript("(function () {return { 'username': $('#UserLogin_UserName').val(), 'password': $('#UserLogin_Password').val(), 'portalCode': $('#PortalCode').val() }})();", this);
                    });

                }
            }
            /// <summary>
            /// Invoke the touch id prompt
            /// </summary>
            /// <param name="data"></param>
            [JavascriptInterface][Export("isReturnForTouchIdPrompt")] 
            public void InvokeTouchIdPrompt(string data)
            {
                if (!FromPortal())
                {
                    return;
                }
                // Precedence groups this as (FingerPrintDisabled != true & isEnabled) &&
                // CheckForFingerPrintStatus(), so the device check and its alerts run only when
                // the first two hold. The pending flag is set before the script is queued so that
                // its result is routed correctly.
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(CustomWebViewRenderer.webView.Context);
                bool isEnabled = prefs.GetBoolean("loginTouchIdEnabled", false);
                if (GlobalVariables.FingerPrintDisabled != true & isEnabled && CheckForFingerPrintStatus())
                {
                    isReturnForTouchIdPrompt = true;
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        CustomWebViewRenderer.webView.EvaluateJavascript("(function () {return { 'username': $('#UserLogin_UserName').val(),  'portalCode': $('#PortalCode').val() }})();", this);
                    });
                }
            }
           

            /// <summary>
            /// Prepares the login page with the stored remember me and touch id state
            /// </summary>
            /// <param name="loginMessage"></param>
            [JavascriptInterface][Export("loadTouchIdLogin")] 
            public void InvokeLoadTouchIdLogin(string loginMessage)
            {
                // loginMessage is the login page's query string, passed in by the login script.
                if (!FromPortal())
                {
                    return;
                }

                // The credentials in App.Settings are cleared each time the login page loads,
                // before either branch runs.
                App.Settings.Username = "";
                App.Settings.Password = "";

                // If the query string contains any configured redirection message while the app
                // still counts as logged in, the session is treated as expired: app state is reset
                // and the element is notified. Otherwise the login page is prepared. An empty
                // message list never matches.
                if (App.Settings.PageRedirectionMessage.Any(loginMessage.Contains) && !App.IsLoggedOut && App.IsLoggedIn)
                {
                    App.SignoutReset();
                    CustomWebViewRenderer renderer;
                    if (customWebViewRenderer != null && customWebViewRenderer.TryGetTarget(out renderer))
                    {
                        renderer.Element.SessionExpired();
                    }
                }
                else {
                    // Both gates are closed, so Redirect cannot navigate until a new login and
                    // fingerprint step complete.
                    LoginSuccess = false;
                    TouchIdSuccess = false;
                    ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(CustomWebViewRenderer.webView.Context);
                    // Builds page function calls from the saved TurnOff flags. Both true gives
                    // RememberMeSwitchOff();TouchIDSwitchOff(); and neither gives an empty
                    // function body.
                    var touchIdRememberMeButtons = (prefs.GetBoolean("TurnOffRememberMeButton", false) ? "RememberMeSwitchOff();" : "")
                                                    + (prefs.GetBoolean("TurnOffTouchIdButton", false) ? "TouchIDSwitchOff();" : "");
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        CustomWebViewRenderer.webView.EvaluateJavascript("(function(){" + touchIdRememberMeButtons + "})()", null);
                    });
                    bool isRememberMeEnabled = prefs.GetBoolean("loginRememberMeEnabled", false);
                    if (isRememberMeEnabled)
                    {
                        // Restores the remembered name, and the portal code for the standard
                        // application, into settings and the form, and ticks the remember-me
                        // checkbox.
                        App.Settings.Username = prefs.GetString("advisorMobileUserName", "");
                        if (App.Settings.Application == "standard")
                        {
                            App.Settings.PortalCode = prefs.GetString("advisorMobilePortalCode", "");
                        }
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            CustomWebViewRenderer.webView.EvaluateJavascript("(function(){ $('#UserLogin_UserName').val(" + JsonConvert.ToString(App.Settings.Username, '\'') + "); $('#rememberMeCheckbox').attr('checked', true); $('#PortalCode').val(" + JsonConvert.ToString(App.Settings.PortalCode, '\'') + ")})()", null);
                        });
                    }
                    bool isTouchIdEnabled = prefs.GetBoolean("loginTouchIdEnabled", false);
                    // When the manager reports no hardware, the page's TouchIdHardwareNotFound is
                    // called. A null manager skips this branch.
                    if (fingerprintManager?.IsHardwareDetected == false)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            CustomWebViewRenderer.webView.EvaluateJavascript("(function(){TouchIdHardwareNotFound();})()", null);
                        });
                    }
                    else if (GlobalVariables.FingerPrintDisabled != true & isTouchIdEnabled && CheckForFingerPrintStatus())
                    {
                        // When fingerprint login is usable, the checkbox is ticked and the
                        // fingerprint sign-in area is shown.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            CustomWebViewRenderer.webView.EvaluateJavascript("(function(){ $('#touchIdCheckbox').prop('checked', true);  $('#divSignInWithTouchId').show();  })()  ", null);
                        });

                        // The prompt opens automatically only when the user did not just log out
                        // and the query string has no redirection message, or when AppForceClosed
                        // is true.
                        if ((App.IsLoggedOut == false && (!App.Settings.PageRedirectionMessage.Any(loginMessage.Contains))) || App.AppForceClosed == true)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            CreateFingerprint("Enter Fingerprint");
                        });
                    }
                }
                    // These one-shot flags are cleared once the login page has been prepared, so a
                    // later login page can prompt automatically.
                    App.AppForceClosed = false;
                    App.IsLoggedOut = false;

                }

            }
            /// <summary>
            /// Reshows the dialog if the fragment already has one. Otherwise it shows the fragment,
            /// but skips this while MainActivity.isPaused is true.
            /// </summary>
            private void CreateFingerprint(string message)
            {
                if (fingerprintDialog.Dialog != null)
                {
                    fingerprintDialog.Dialog.Show();
                }
                else
                {
                    if (!MainActivity.isPaused)
                    {
                        fingerprintDialog.Show(fragmentManager, "dialog");
                    }
                }
                
            }
            /// <summary>
            /// Invoked when the user select the view as client
            /// </summary>
            /// <param name="landingPage"></param>
            [JavascriptInterface][Export("viewAsClient")]
            public void InvokeViewAsClientAction(string landingPage)
            {
                if (!FromPortal())
                {
                    return;
                }
                // Stored in url and passed straight to LoginSucceeded, without waiting for the
                // two-flag gate.
                url = landingPage;
                CustomWebViewRenderer renderer;
                if (customWebViewRenderer != null && customWebViewRenderer.TryGetTarget(out renderer))
                {
                    renderer.Element.LoginSucceeded(url);
                }
            }
            /// <summary>
            /// Identifying the success updation
            /// </summary>
            private void Redirect()
            {
                // Runs on every flag change. Example: touchIdCheck sets TouchIdSuccess false,
                // loginSuccess sets LoginSuccess true with no redirect, and then the
                // touchIdNotTrue result sets TouchIdSuccess true, which passes url to
                // LoginSucceeded if the renderer is still alive.
                CustomWebViewRenderer renderer;
                if (LoginSuccess && TouchIdSuccess)
                    if (customWebViewRenderer != null && customWebViewRenderer.TryGetTarget(out renderer))
                    {
                        renderer.Element.LoginSucceeded(url);
                    }
            }
        }
    }
}
