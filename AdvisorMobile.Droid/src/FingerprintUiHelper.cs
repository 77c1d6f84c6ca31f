/*
 * Drives the fingerprint dialog's feedback. The builder captures the FingerprintManager, and Build
 * ties it to an icon, a status TextView and a Callback. StartListening then hands this object to
 * the sensor as its AuthenticationCallback. The sensor's answers repaint the icon and text through
 * ShowState. Only a success or an error reaches the Callback, while a mismatch just asks for
 * another try, and StopListening cancels the pending request.
 */
using Android.Hardware.Fingerprints;
using Android.OS;
using Android.Widget;

namespace AdvisorMobile.Droid
{
    /// <summary>
    /// Listens to the fingerprint sensor for the dialog: each state shows in the icon's tint and
    /// the status text, and the callback hears of a success or an error.
    /// </summary>
    public class FingerprintUiHelper : FingerprintManager.AuthenticationCallback
    {
        /// <summary>
        /// These colors are shared by every instance; ShowState applies them to the icon only, and
        /// the status text keeps its own color.
        /// </summary>
        static readonly Android.Graphics.Color hintColor = new Android.Graphics.Color(0x42, 0x42, 0x42);
        static readonly Android.Graphics.Color successColor = new Android.Graphics.Color(0x00, 0x96, 0x88);
        static readonly Android.Graphics.Color errorColor = new Android.Graphics.Color(0xF4, 0x51, 0x1E);

        readonly FingerprintManager fingerprintManager;
        readonly ImageView icon;
        readonly TextView errorTextView;
        readonly Callback callback;
        /// <summary>
        /// StartListening sets this and StopListening clears it; null means no request is pending,
        /// so StopListening may be called any number of times.
        /// </summary>
        CancellationSignal cancellationSignal;

        public interface Callback
        {
            void OnAuthenticated();

            void OnError();
        }

        /// <summary>
        /// Private, so instances come only from FingerprintUiHelperBuilder.Build, which supplies
        /// the manager.
        /// </summary>
        FingerprintUiHelper(FingerprintManager fingerprintManager, ImageView icon, TextView errorTextView, Callback callback)
        {
            this.fingerprintManager = fingerprintManager;
            this.icon = icon;
            this.errorTextView = errorTextView;
            this.callback = callback;
        }

        public bool IsFingerprintAuthAvailable
        {
            // Both detected hardware and at least one enrolled fingerprint are needed, and
            // StartListening checks this before asking the sensor.
            get { return fingerprintManager.IsHardwareDetected && fingerprintManager.HasEnrolledFingerprints; }
        }

        public void StartListening(FingerprintManager.CryptoObject cryptoObject)
        {
            // Without a sensor or an enrolled finger, it returns without changing the icon or text
            // and without ever calling the callback, so the caller gets no answer at all.
            if (!IsFingerprintAuthAvailable)
            {
                return;
            }
            // A fresh signal is made for each request, so that a later StopListening cancels this
            // request.
            cancellationSignal = new CancellationSignal();
            // Passes this object as the callback, so the overrides below receive the sensor's
            // answers for this request.
            fingerprintManager.Authenticate(cryptoObject, cancellationSignal, 0, this, null);
            ShowState("Touch the fingerprint sensor", hintColor);
        }

        public void StopListening()
        {
            if (cancellationSignal != null)
            {
                cancellationSignal.Cancel();
                cancellationSignal = null;
            }
        }

        public override void OnAuthenticationSucceeded(FingerprintManager.AuthenticationResult result)
        {
            ShowState("Fingerprint recognized", successColor);
            callback.OnAuthenticated();
        }

        /// <summary>
        /// A finger that does not match only updates the text; the request stays active and the
        /// callback is not told, so the user can try again.
        /// </summary>
        public override void OnAuthenticationFailed()
        {
            ShowState("Fingerprint not recognized. Try again.", errorColor);
        }

        /// <summary>
        /// The system's own message is shown, and OnError lets the caller fall back to another way
        /// of signing in.
        /// </summary>
        public override void OnAuthenticationError(FingerprintState errorCode, Java.Lang.ICharSequence errString)
        {
            ShowState(errString.ToString(), errorColor);
            callback.OnError();
        }

        void ShowState(string text, Android.Graphics.Color color)
        {
            // Tints the icon and replaces the text in one step, so both always show the same
            // state.
            icon.SetColorFilter(color);
            errorTextView.Text = text;
        }

        public class FingerprintUiHelperBuilder
        {
            readonly FingerprintManager fingerprintManager;

            public FingerprintUiHelperBuilder(FingerprintManager fingerprintManager)
            {
                this.fingerprintManager = fingerprintManager;
            }

            public FingerprintUiHelper Build(ImageView icon, TextView errorTextView, Callback callback)
            {
                return new FingerprintUiHelper(fingerprintManager, icon, errorTextView, callback);
            }
        }
    }
}
