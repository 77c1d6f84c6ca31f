/*
 * Serves as the entry activity: on creation it starts MainActivity and finishes itself, so only
 * MainActivity remains and back does not return here.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace AdvisorMobile.Droid
{
    /// <summary>
    /// The app's launcher: it starts MainActivity and closes.
    /// </summary>
    [Activity(Label = "AdvisorMobile", Icon = "@drawable/icon", Theme = "@style/MyTheme", MainLauncher = true)]
    public class LauncherActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(new Intent(this, typeof(MainActivity)));
            Finish();
        }
    }
}
