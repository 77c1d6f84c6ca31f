// Stand-in for Android.App and Android.OS (activities, dialogs, fragments, the keyguard, handlers) and
// Android.Hardware.Fingerprints (the sensor, answered by the AndroidHost's finger command).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Always posts to the main thread, whatever thread made the Handler, unlike Android, which
        /// posts to the handler's own looper.
        /// </summary>
        public bool Post(Action action)
        {
            StandIn.MainThread.Post(action);
            return true;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API 28 in this stub, where Android gives the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Only sets the flag here; Android also cancels the running operation and calls any cancel
        /// listener.
        /// </summary>
        public void Cancel()
        {
            IsCanceled = true;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public class Activity : Context
    {
        public Activity()
        {
            Window = new Window(this);
            FragmentManager = new FragmentManager(this);
        }

        public Window Window { get; }
        public FragmentManager FragmentManager { get; }
        public Intent Intent { get; internal set; }
        public ScreenOrientation RequestedOrientation { get; set; }
        public bool IsFinishing { get; private set; }
        internal bool IsResumed { get; private set; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual View OnCreateView(string name, Context context, Util.IAttributeSet attrs) => null;

        public virtual View OnCreateView(View parent, string name, Context context, Util.IAttributeSet attrs) => OnCreateView(name, context, attrs);

        /// <summary>
        /// No prompt appears in this stub: the result is posted at once with whatever
        /// CheckCallingOrSelfPermission reports, where Android asks the user.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            StandIn.MainThread.Post(() => OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, p => CheckCallingOrSelfPermission(p))));
        }

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null, false));

        public void SetContentView(View view)
        {
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            decor.AddView(view);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public void Finish()
        {
            IsFinishing = true;
            StandIn.Phone.Finish(this);
        }

        internal void PerformCreate(Bundle bundle)
        {
            OnCreate(bundle);
            OnStart();
        }

        internal void PerformResume()
        {
            IsResumed = true;
            OnResume();
        }

        internal void PerformPause()
        {
            IsResumed = false;
            OnPause();
        }

        internal void PerformDestroy() => OnDestroy();
    }

    public class KeyguardManager : Java.Lang.Object
    {
        public bool IsKeyguardSecure => StandIn.Phone.ScreenLock;
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0
    }

    public enum DialogFragmentStyle
    {
        Normal = 0
    }

    /// <summary>
    /// A dialog: while shown it is on the phone's screen, over the activity.
    /// </summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public string Title { get; private set; }
        public View ContentView { get; internal set; }
        public bool IsShowing => StandIn.Phone.Dialogs.Contains(this);
        internal Action Dismissed;

        public void SetTitle(string title)
        {
            Title = title;
        }

        /// <summary>
        /// Ignored here, as is SetCancelable, so these settings change nothing in this stub, unlike
        /// Android.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public void SetCancelable(bool flag)
        {
        }

        public virtual void Show()
        {
            if (!IsShowing)
            {
                StandIn.Phone.Dialogs.Add(this);
            }
        }

        public void Dismiss()
        {
            if (StandIn.Phone.Dialogs.Remove(this))
            {
                Dismissed?.Invoke();
            }
        }
    }

    public class ProgressDialog : Dialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public bool Indeterminate { get; set; }
        public string Message { get; private set; }

        public void SetProgressStyle(ProgressDialogStyle style)
        {
        }

        public void SetMessage(string message)
        {
            Message = message;
        }
    }

    public class AlertDialog : Dialog
    {
        AlertDialog(Context context) : base(context)
        {
        }

        public string Message { get; private set; }
        public string PositiveButton { get; private set; }
        EventHandler<DialogClickEventArgs> positiveHandler;

        /// <summary>
        /// A tap on the dialog's button.
        /// </summary>
        public void ClickPositive() => positiveHandler?.Invoke(this, new DialogClickEventArgs());

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                dialog.SetTitle(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            /// <summary>
            /// The handler runs only through ClickPositive, which does not dismiss the dialog,
            /// unlike Android, where a button tap also closes it.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.PositiveButton = text;
                dialog.positiveHandler = handler;
                return this;
            }

            /// <summary>
            /// Returns the same dialog on every call, where Android's builder makes a new one each
            /// time.
            /// </summary>
            public AlertDialog Create() => dialog;
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public Context Context { get; internal set; }

        public string GetString(int resId) => Context.GetString(resId);

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }
    }

    /// <summary>
    /// Shows its dialog with the view that OnCreateView makes; listens from OnResume to OnPause.
    /// </summary>
    public class DialogFragment : Fragment
    {
        FragmentManager manager;

        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;
        public int Theme { get; private set; }

        public void SetStyle(DialogFragmentStyle style, int theme)
        {
            Theme = theme;
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
        }

        /// <summary>
        /// Runs synchronously in this stub: OnCreate, OnCreateView, showing and OnResume all happen
        /// before Show returns, and the Cancelable and style settings are not applied. Android
        /// instead commits a transaction and builds the dialog later.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            this.manager = manager;
            Context = manager.Activity;
            manager.Tags[tag] = this;
            OnCreate(null);
            Dialog = new Dialog(Context);
            var container = new Widget.FrameLayout(Context);
            OnCreateView(LayoutInflater.From(Context), container, null);
            Dialog.ContentView = container;
            Dialog.Dismissed = () => Close();
            Dialog.Show();
            OnResume();
        }

        public void Dismiss() => Dialog?.Dismiss();

        void Close()
        {
            var dialog = Dialog;
            OnPause();
            Dialog = null;
            manager.Remove(this);
            OnDismiss(dialog);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly Dictionary<string, Fragment> Tags = new Dictionary<string, Fragment>();

        internal FragmentManager(Activity activity)
        {
            Activity = activity;
        }

        internal Activity Activity { get; }

        public Fragment FindFragmentByTag(string tag) => Tags.TryGetValue(tag, out var fragment) ? fragment : null;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Remove(Fragment fragment)
        {
            foreach (var tag in new List<string>(Tags.Keys))
            {
                if (Tags[tag] == fragment)
                {
                    Tags.Remove(tag);
                }
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Fragment> removed = new List<Fragment>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            removed.Add(fragment);
            return this;
        }

        /// <summary>
        /// Removals take effect at once and 0 is returned, where Android schedules the commit and
        /// returns its identifier.
        /// </summary>
        public int Commit()
        {
            removed.ForEach(manager.Remove);
            return 0;
        }
    }
}

namespace Android.Hardware.Fingerprints
{
    public enum FingerprintState
    {
        ErrorLockout = 7
    }

    /// <summary>
    /// The sensor: present and enrolled as the phone is set up; an authentication is answered
    /// by the next finger on it.
    /// </summary>
    public class FingerprintManager : Java.Lang.Object
    {
        public bool IsHardwareDetected => StandIn.Phone.HasSensor;

        public bool HasEnrolledFingerprints => StandIn.Phone.HasSensor && StandIn.Phone.FingerEnrolled;

        /// <summary>
        /// The crypto object, flags and handler are ignored; only the cancel signal and callback
        /// are kept for the finger command to answer.
        /// </summary>
        public void Authenticate(CryptoObject crypto, CancellationSignal cancel, int flags, AuthenticationCallback callback, Handler handler)
        {
            StandIn.Phone.Listening = (cancel, callback);
        }

        public class CryptoObject : Java.Lang.Object
        {
        }

        public class AuthenticationResult : Java.Lang.Object
        {
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationError(FingerprintState errorCode, Java.Lang.ICharSequence errString)
            {
            }
        }
    }
}
