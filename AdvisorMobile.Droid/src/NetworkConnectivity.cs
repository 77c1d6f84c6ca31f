/*
 * Receives connectivity broadcasts and tells a registered callback when the network drops or comes
 * back. With no callback set, broadcasts are ignored.
 */
using Android.App;
using Android.Content;
using Android.Net;

namespace AdvisorMobile.Droid
{
    [BroadcastReceiver]
    public class NetworkConnectivity : BroadcastReceiver
    {
        public interface NetworkLostCallback
        {
            void OnNetworkLost();
            void OnNetworkRegained();
        }

        private NetworkLostCallback mNetworkLostCallback = null;

        public void SetNetworkLostCallback(NetworkLostCallback callback)
        {
            mNetworkLostCallback = callback;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (mNetworkLostCallback != null)
            {
                ConnectivityManager connectivityManager = (ConnectivityManager)
                        context.GetSystemService(Context.ConnectivityService);
                NetworkInfo netInfo = connectivityManager.ActiveNetworkInfo;
                // An active network that is connected or still connecting counts as connected. No
                // active network counts as lost.
                bool connected = netInfo != null && netInfo.IsConnectedOrConnecting;

                if (connected)
                {
                    // A regain is reported only while App.ConnectionLost is set, so a connected
                    // broadcast with no earlier loss does nothing.
                    if (App.ConnectionLost)
                    {
                        mNetworkLostCallback.OnNetworkRegained();
                    }
                }
                else
                {
                    mNetworkLostCallback.OnNetworkLost();
                }
            }
        }
    }
}
