/*
 * Shows a reconnect screen that watches connectivity and moves on once the network returns.
 * OnCreate registers a NetworkConnectivity receiver with this activity as its callback, and
 * OnDestroy unregisters it. When the network is regained, the activity resets sign-in state,
 * clears the shared progress dialog and starts MainActivity. The settings button opens wireless
 * settings instead. Either path finishes this activity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AdvisorMobile.Droid
{
    [Activity(Label = "ReconnectActivity")]
    public class ReconnectActivity : Activity, NetworkConnectivity.NetworkLostCallback, View.IOnClickListener
    {
        NetworkConnectivity mReceiver;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.activity_reconnect);
            RegisterNetworkServiceAction();
            Button intentSettingsButton = (Button)FindViewById(Resource.Id.intent_settings_button);
            intentSettingsButton.SetOnClickListener(this);
            base.OnCreate(savedInstanceState);
        }

        protected override void OnDestroy()
        {
            // The receiver registered in OnCreate goes with the activity.
            UnregisterReceiver(mReceiver);
            base.OnDestroy();
        }

        public void RegisterNetworkServiceAction()
        {
            mReceiver = new NetworkConnectivity();
            mReceiver.SetNetworkLostCallback(this);

            IntentFilter intentFilter = new IntentFilter();
            // The filter admits only the connectivity-change action, so the receiver's OnReceive
            // runs on connection changes.
            intentFilter.AddAction("android.net.conn.CONNECTIVITY_CHANGE");

            RegisterReceiver(mReceiver, intentFilter);
        }

        public void DetermineIsTablet()
        {
            // Tablets are locked to landscape and phones to portrait.
            if (IsTablet(this))
            {
                RequestedOrientation = ScreenOrientation.Landscape;
            }
            else
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }
        }

        public static bool IsTablet(Context context)
        {
            return context.Resources.GetBoolean(Resource.Boolean.isTablet);
        }

        /// <summary>
        /// A loss needs no action here; only a regain moves on.
        /// </summary>
        public void OnNetworkLost()
        {

        }

        public void OnNetworkRegained()
        {
            App.SignoutReset();
            // Cleared before restarting, so a later connected broadcast is not reported as
            // regained again.
            App.ConnectionLost = false;
            GlobalVariables.progress = null;
            var intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);
            Finish();
        }

        public void OnClick(View v)
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionWirelessSettings);
            this.StartActivity(intent);
            Finish();
        }
    }
}
