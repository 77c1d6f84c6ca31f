/*
 * Tests for how the app reacts to the device: the session timeout on resume, an unreachable
 * portal, network loss and the reconnect screen, the connectivity receiver, the back button,
 * fingerprint sign-in, stored credentials and links that open other apps. The Phone helper
 * switches background, network and fingerprint-sensor states and records activities and intents
 * that were started. App and Forms state is read and changed inside MainThread.Run, while WaitFor
 * polls the rendered screen text until the expected text shows.
 */
using System;
using System.Linq;
using AdvisorMobile.Droid;
using Android.Content;
using StandIn;
using Xamarin.Auth;
using Xamarin.Forms;
using Xunit;

namespace AdvisorMobile.Tests
{
    public class DeviceTests : PhoneTest
    {
        /// <summary>
        /// Leaves the app on the documents list, one of the page kinds the timeout applies to.
        /// </summary>
        static void SignInToDocuments()
        {
            SignInAsJane();
            OpenFromMenu("DOCUMENTS", "-- Documents --");
        }

        [Fact]
        public void ResumingAfterTheTimeoutSignsOut()
        {
            SignInToDocuments();
            // A short trip to the background and back keeps the session, because lastActiveTime is
            // still recent.
            MainThread.Run(() => Phone.SetBackground(true));
            MainThread.Run(() => Phone.SetBackground(false));
            WaitFor("-- Documents --");
            MainThread.Run(() => Phone.SetBackground(true));
            // This is set between pause and resume, so the resume check finds the time one minute
            // past SessionTimeout; with the 20 minutes the portal sends, that is 21 minutes ago.
            MainThread.Run(() => App.lastActiveTime = DateTime.Now.AddMinutes(-(App.SessionTimeout + 1)));
            MainThread.Run(() => Phone.SetBackground(false));
            WaitFor("] Login");
            MainThread.Run(() => Assert.False(App.IsLoggedIn));
        }

        [Fact]
        public void TimeoutAppliesOnlyToASignedInDocumentsOrAnnouncementsPage()
        {
            SignInAsJane();
            MainThread.Run(() =>
            {
                App.lastActiveTime = DateTime.Now.AddHours(-1);
                // Signed in on the dashboard, a call with no argument leaves the session alone,
                // even though the last activity was an hour ago.
                App.PerformSessionTimeOut();
                Assert.True(App.IsLoggedIn);
                App.IsLoggedOut = true;
                // With true passed, a session is still kept while IsLoggedOut is set, and is
                // signed out only once IsLoggedOut is false.
                App.PerformSessionTimeOut(true);
                Assert.True(App.IsLoggedIn);
                App.IsLoggedOut = false;
                App.PerformSessionTimeOut(true);
                Assert.False(App.IsLoggedIn);
                // After the timeout, the login page becomes MainPage.
                Assert.IsType<LoginPage>(Application.Current.MainPage);
            });
        }

        [Fact]
        public void APortalThatCannotBeReachedSignsOutWithoutACrash()
        {
            SignInAsJane();
            // The test expects loading from this address to fail, so the next page load ends in a
            // browser error page.
            MainThread.Run(() => App.Settings.BaseAddress = "http://127.0.0.1:9");
            MainThread.Run(Phone.Back);
            WaitFor("web: chrome-error://");
            // Settle gives the failure handling time to finish before sign-out and the absence of
            // crashes are checked.
            Phone.Settle(1000);
            MainThread.Run(() =>
            {
                Assert.False(App.IsLoggedIn);
                Assert.Empty(MainThread.Crashes);
            });
        }

        [Fact]
        public void NetworkLossShowsTheReconnectScreenWhoseButtonOpensSettings()
        {
            SignInAsJane();
            // Losing the network in the foreground signs out and leaves the reconnect screen as
            // the only activity.
            MainThread.Run(() => Phone.SetNetwork(false));
            var screen = WaitFor("[ReconnectActivity]");
            MainThread.Run(() =>
            {
                Assert.False(App.IsLoggedIn);
                Assert.Single(Phone.Activities);
            });
            // The button opens wireless settings and closes the app.
            screen.Tap("Wireless settings");
            screen = WaitFor("(the app is closed)");
            Assert.Contains("Settings: android.settings.WIRELESS_SETTINGS", screen.Text);
        }

        [Fact]
        public void NetworkRegainedStartsTheAppAgainAndALossWhilePausedIsOnlyRecorded()
        {
            SignInAsJane();
            MainThread.Run(() =>
            {
                Phone.SetBackground(true);
                ((MainActivity)Phone.Foreground).OnNetworkLost();
                Assert.True(App.ConnectionLost);
                Assert.True(App.IsLoggedIn);
                Phone.SetNetwork(false);
                // Resuming with the network still off then shows the reconnect screen.
                Phone.SetBackground(false);
            });
            WaitFor("[ReconnectActivity]");
            MainThread.Run(() => Phone.SetNetwork(true));
            // Getting the network back restarts at login with MainActivity as the only activity
            // and ConnectionLost cleared.
            WaitFor("] Login");
            MainThread.Run(() =>
            {
                Assert.IsType<MainActivity>(Phone.Activities.Single());
                Assert.False(App.ConnectionLost);
            });
        }

        /// <summary>
        /// Counts the receiver's callbacks so the test can check how many of each were reported.
        /// </summary>
        class Reports : NetworkConnectivity.NetworkLostCallback
        {
            public int Lost;
            public int Regained;

            public void OnNetworkLost() => Lost++;

            public void OnNetworkRegained() => Regained++;
        }

        [Fact]
        public void ConnectivityReportsEveryLossAndARegainOnlyAfterALoss()
        {
            var reports = new Reports();
            var receiver = new NetworkConnectivity();
            receiver.SetNetworkLostCallback(reports);
            MainThread.Run(() =>
            {
                Phone.SetBackground(true);
                var filter = new IntentFilter();
                filter.AddAction("android.net.conn.CONNECTIVITY_CHANGE");
                Phone.Foreground.RegisterReceiver(receiver, filter);
            });
            // Trace: the first on is not reported as a regain, each off adds a loss (Lost becomes
            // 2), and the final on with ConnectionLost set adds one regain.
            foreach (var on in new[] { true, false, false })
            {
                MainThread.Run(() => Phone.SetNetwork(on));
                // Settle lets each broadcast be delivered before the next network change.
                Phone.Settle();
            }
            MainThread.Run(() =>
            {
                // ConnectionLost is set by hand, so the regain depends on this flag and not on the
                // losses that came before.
                App.ConnectionLost = true;
                Phone.SetNetwork(true);
            });
            Phone.Settle();
            MainThread.Run(() => Phone.Foreground.UnregisterReceiver(receiver));
            Assert.Equal((2, 1), (reports.Lost, reports.Regained));
        }

        [Fact]
        public void BackLeadsToTheLandingPageWhenSignedInAndClosesTheAppWhenNot()
        {
            SignInAsJane();
            OpenFromMenu("CONTACT", "Adam Advisor");
            // MainPage is captured to show that Back puts a new landing page in place rather than
            // keeping the contact page.
            var before = MainThread.Run(() => Application.Current.MainPage);
            MainThread.Run(Phone.Back);
            WaitFor("Jane Client: Dashboard");
            MainThread.Run(() => Assert.NotSame(before, Application.Current.MainPage));

            Restart();
            WaitFor("] Login");
            // After Restart nobody is signed in, and Back on the login page closes the app.
            MainThread.Run(Phone.Back);
            WaitFor("(the app is closed)");
        }

        /// <summary>
        /// Signs in with the Touch ID option and accepts the finger, which enrols the account for
        /// fingerprint sign-in.
        /// </summary>
        static void EnrolFingerprint()
        {
            SignIn("jane", "jane-pass", "Touch ID");
            WaitFor("Touch the fingerprint sensor");
            MainThread.Run(() => Phone.Finger("ok"));
            WaitFor("Jane Client: Dashboard");
        }

        [Fact]
        public void FingerprintEnrolsThenSignsIn()
        {
            EnrolFingerprint();
            // The credential store now holds the enrolled user name.
            Assert.Equal("jane", new AccountStoreHelper().UserName);
            SignOut();
            WaitFor("Sign in with Touch ID").Tap("Sign in with Touch ID");
            WaitFor("Touch the fingerprint sensor");
            // A rejected finger keeps the prompt up with a retry message, and a later accepted
            // finger signs in.
            MainThread.Run(() => Phone.Finger("no"));
            WaitFor("Fingerprint not recognized. Try again.");
            MainThread.Run(() => Phone.Finger("ok"));
            WaitFor("Jane Client: Dashboard");
        }

        [Fact]
        public void FingerprintErrorsCancelAndDeviceStatesShowTheirMessages()
        {
            SignIn("jane", "jane-pass", "Touch ID");
            WaitFor("Touch the fingerprint sensor");
            MainThread.Run(() => Phone.Finger("error"));
            // A sensor error shows an alert whose message has the user name placed between two
            // resource strings.
            WaitFor($"[alert] Fingerprint Authentication Error: {AndroidStrings.fingerprintAuthenticationError1}jane{AndroidStrings.fingerprintAuthenticationError2}");
            Restart();
            SignIn("jane", "jane-pass", "Touch ID");
            // Cancelling the prompt still completes the password sign-in.
            WaitFor("Touch the fingerprint sensor").Tap("Cancel");
            WaitFor("Jane Client: Dashboard");

            Restart();
            // Each device state is changed after Restart and is seen at the next sign-in, where it
            // gives its own alert.
            Phone.FingerEnrolled = false;
            SignIn("jane", "jane-pass", "Touch ID");
            WaitFor("[alert] Sign in: " + AndroidStrings.addFingerprint);
            Restart();
            Phone.ScreenLock = false;
            SignIn("jane", "jane-pass", "Touch ID");
            WaitFor("[alert] Sign in: " + AndroidStrings.addLoginPin);
            // The sensor flag is changed before Restart, so the rebuilt login page no longer
            // offers Touch ID.
            Phone.HasSensor = false;
            Restart();
            Assert.DoesNotContain("Touch ID", WaitFor("] Login").Text);
        }

        [Fact]
        public void FingerprintRefusesAnotherUserName()
        {
            EnrolFingerprint();
            SignOut();
            var screen = WaitFor("Sign in with Touch ID");
            // A user name other than the enrolled one is refused for fingerprint sign-in.
            screen.Type("User name", "tom");
            screen.Tap("Sign in with Touch ID");
            WaitFor("[alert] Sign in: " + AndroidStrings.unauthorizedNewUser);
        }

        [Fact]
        public void BlankCredentialsAreNotSaved()
        {
            var store = new AccountStoreHelper();
            store.SaveCredentials("jane", "jane-pass");
            // Calls with a blank or whitespace user name or password are ignored, so the first
            // pair stays stored.
            store.SaveCredentials("tom", " ");
            store.SaveCredentials("", "tom-pass");
            Assert.Equal(("jane", "jane-pass"), (store.UserName, store.Password));
        }

        [Fact]
        public void LinksToOtherAppsStartTheirIntentsAndThePageStays()
        {
            SignInAsJane();
            var screen = OpenFromMenu("CONTACT", "Adam Advisor");
            foreach (var link in new[] { "Email", "Call", "Office", "Website" })
            {
                screen.Tap(link);
                // Each link starts another app's intent and then returns to the same screen; the
                // intents are checked in tap order below.
                screen = WaitFor("[another app opened]");
            }
            Assert.Equal(new[]
            {
                "Mail: android.intent.action.SEND mailto:adam@advisors.example message/rfc822 android.intent.extra.EMAIL=adam@advisors.example",
                "Phone: android.intent.action.DIAL tel:+1-555-0100",
                "Maps: android.intent.action.VIEW geo:40.7128,-74.0060",
                "Browser: android.intent.action.VIEW http://advisors.example/adam"
            }, Phone.OtherApps);
            // The contact page is still shown after all four links.
            Assert.Contains("web: http://127.0.0.1:5080/Contact.aspx", screen.Text);
        }
    }
}
