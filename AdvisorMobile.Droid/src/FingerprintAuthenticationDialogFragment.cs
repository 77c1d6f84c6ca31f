/*
 * Shows a sign-in dialog that waits for a fingerprint and reports how it ended to the web view's
 * JavaScript bridge. OnCreateView inflates the layout and builds a FingerprintUiHelper around the
 * icon and status views, with this fragment as the helper's callback. OnResume and OnPause start
 * and stop listening, using the crypto object that SetCryptoObject stored earlier. Success, error
 * or the cancel button each store a word in message and dismiss the dialog. OnDismiss then
 * forwards that word.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Fingerprints;
using Android.OS;
using Android.Views;
using Android.Widget;
using AdvisorMobile.Droid.CustomRenderers;

namespace AdvisorMobile.Droid
{
    public class FingerprintAuthenticationDialogFragment : DialogFragment, FingerprintUiHelper.Callback
    {
        Button mCancelButton;
        View mFingerprintContent;

        FingerprintManager.CryptoObject mCryptoObject;
        FingerprintUiHelper mFingerprintUiHelper;
        FingerprintUiHelper.FingerprintUiHelperBuilder mFingerprintUiHelperBuilder;
        /// <summary>
        /// Outcome word sent when the dialog is dismissed: "Success", "Error" or "Cancel". It stays
        /// null if the dialog closes without one of those paths setting it.
        /// </summary>
        string message;

        public override void OnDismiss(IDialogInterface dialog)
        {
            CustomWebViewRenderer.jsBridge.OnDismissDialog(this.message);
            base.OnDismiss(dialog);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Dialog.SetTitle(GetString(Resource.String.sign_in));
            Dialog.SetCanceledOnTouchOutside(false);
           
            View v = inflater.Inflate(Resource.Layout.fingerprint_dialog_container, container, true);
            mCancelButton = (Button)v.FindViewById(Resource.Id.cancel_button);
            mCancelButton.Click += (sender, e) =>
            {
                this.message = "Cancel";
                Dismiss();
            };
            mFingerprintContent = v.FindViewById(Resource.Id.fingerprint_container);

            var service = (FingerprintManager)Context.GetSystemService(Android.Content.Context.FingerprintService);

            mFingerprintUiHelperBuilder = new FingerprintUiHelper.FingerprintUiHelperBuilder(service);
            mFingerprintUiHelper = mFingerprintUiHelperBuilder.Build(
                (ImageView)v.FindViewById(Resource.Id.fingerprint_icon),
                (TextView)v.FindViewById(Resource.Id.fingerprint_status), this);
            // UpdateStage uses the cancel button and content view, so it must run after both are
            // found above.
            UpdateStage();
            return v;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Listening follows the resumed state. SetCryptoObject must be called before the
            // dialog resumes, or the helper receives null.
            mFingerprintUiHelper.StartListening(mCryptoObject);
        }

        public override void OnPause()
        {
            base.OnPause();
            mFingerprintUiHelper.StopListening();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            SetStyle(DialogFragmentStyle.Normal, Resource.Style.FingerprintDialogTheme);
            base.OnCreate(savedInstanceState);
        }

        public void SetCryptoObject(FingerprintManager.CryptoObject cryptoObject)
        {
            mCryptoObject = cryptoObject;
        }

        void UpdateStage()
        {
            mCancelButton.Text = mCancelButton.Resources.GetString(Resource.String.cancel);
            mFingerprintContent.Visibility = ViewStates.Visible;
        }

        public void OnAuthenticated()
        {
            message = "Success";
            Dismiss();
        }

        public void OnError()
        {
            message = "Error";
            Dismiss();
        }
    }
}
