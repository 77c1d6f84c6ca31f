using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdvisorMobile.Tests
{
    /// <summary>
    /// Starts the portal stand-in and the phone once; each test opens the app afresh, its data
    /// cleared, as a person would after reinstalling it.
    /// </summary>
    public class PhoneFixture
    {
        public PhoneFixture()
        {
            var portal = Assembly.Load("PortalServer").EntryPoint;
            new Thread(() => portal.Invoke(null, new object[] { new string[0] })) { IsBackground = true }.Start();
            using (var client = new HttpClient())
            {
                for (var i = 0; i < 100 && !Up(client); i++)
                {
                    Thread.Sleep(100);
                }
            }
            Phone.Start(Assembly.Load("AdvisorMobile.Droid"));
        }

        static bool Up(HttpClient client)
        {
            try
            {
                return client.GetAsync("http://127.0.0.1:5080/Login.aspx").Result.IsSuccessStatusCode;
            }
            catch (AggregateException)
            {
                return false;
            }
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }

    [Collection("phone")]
    public abstract class PhoneTest : IDisposable
    {
        protected PhoneTest()
        {
            Restart();
        }

        /// <summary>
        /// Opens the app afresh, its data cleared, on a phone set up as the test has set it.
        /// </summary>
        protected static void Restart()
        {
            Phone.ClearAppData();
            MainThread.Run(() =>
            {
                App.SignoutReset();
                App.IsLoggedOut = false;
                App.ConnectionLost = false;
                App.AppForceClosed = false;
            });
            lock (MainThread.Crashes)
            {
                MainThread.Crashes.Clear();
            }
            Phone.Open();
        }

        public void Dispose()
        {
            Phone.HasSensor = Phone.FingerEnrolled = Phone.ScreenLock = true;
            Phone.IsTablet = false;
            Assert.Empty(MainThread.Crashes);
        }

        /// <summary>
        /// The screen once it shows the text (or, with absent, no longer shows it).
        /// </summary>
        protected static Screen WaitFor(string text, bool absent = false, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                Phone.Settle(200);
                var screen = Screen.Read();
                if (screen.Text.Contains(text) != absent || DateTime.Now > end)
                {
                    Assert.True(screen.Text.Contains(text) != absent, $"expected {(absent ? "no " : "")}'{text}' on the screen:\n{screen.Text}");
                    return screen;
                }
            }
        }

        /// <summary>
        /// Opens the menu with the toolbar's menu button and taps the item.
        /// </summary>
        protected static Screen OpenFromMenu(string item, string shows)
        {
            MainThread.Run(FormsPlatform.TapMenuButton);
            WaitFor("== menu ==").Tap(item);
            return WaitFor(shows);
        }

        /// <summary>
        /// Signs in as the client user jane, on her landing page.
        /// </summary>
        protected static Screen SignInAsJane(params string[] ticks)
        {
            SignIn("jane", "jane-pass", ticks);
            return WaitFor("Jane Client: Dashboard");
        }

        protected static Screen SignOut()
        {
            MainThread.Run(FormsPlatform.TapMenuButton);
            WaitFor("== menu ==").Tap("SIGN OUT");
            return WaitFor("] Login");
        }

        protected static Screen SignIn(string user, string password, params string[] ticks)
        {
            var screen = WaitFor("] Login");
            screen.Type("User name", user);
            screen.Type("Password", password);
            screen.Type("Portal code", "ACME");
            foreach (var tick in ticks)
            {
                screen.Tap(tick);
            }
            screen.Tap("Login");
            return Screen.Read();
        }
    }
}
