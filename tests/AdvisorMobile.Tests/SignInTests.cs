/*
 * Tests the sign-in flows: a client reaching the menu page, an advisor choosing a client first, a
 * new user accepting the agreement, Remember me, wrong or blank input, sign-out, a session ended
 * on the portal, and the bridge that waits for both the login and the fingerprint step. State is
 * read through App, AppPage.mobileData and FormsPlatform inside MainThread.Run.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using AdvisorMobile.Droid.CustomRenderers;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace AdvisorMobile.Tests
{
    public class SignInTests : PhoneTest
    {
        [Fact]
        public void ClientSignsInToTheMenuPageOnTheLandingPage()
        {
            SignInAsJane();
            MainThread.Run(() =>
            {
                Assert.True(App.IsLoggedIn);
                // The landing page, token and session timeout all come from the portal's sign-in
                // answer.
                Assert.Equal("Dashboard.aspx", App.Url);
                Assert.NotEmpty(App.AuthorizationToken);
                Assert.Equal(20, App.SessionTimeout);
                Assert.IsType<AppPage>(Application.Current.MainPage);
                Assert.Equal("JANE CLIENT", AppPage.mobileData.UsernameMenuItem.Title);
                Assert.Equal("DASHBOARD", AppPage.mobileData.CurrentPageTitle);
            });
        }

        [Fact]
        public void AdvisorPicksAClientBeforeTheMenuPage()
        {
            SignIn("adam", "adam-pass");
            var screen = WaitFor("Select a client");
            // An advisor first gets the client picker as a plain web page, and the menu page
            // appears only once a client is chosen.
            MainThread.Run(() => Assert.IsType<WebContentPage>(Application.Current.MainPage));
            screen.Tap("Tom Client");
            WaitFor("Tom Client: Holdings");
            MainThread.Run(() =>
            {
                Assert.Equal("Holdings.aspx", App.Url);
                Assert.IsType<AppPage>(Application.Current.MainPage);
            });
            WaitFor("menu button");
        }

        [Fact]
        public void NewUserAcceptsTheClientUserAgreementBeforeTheMenuPage()
        {
            SignIn("kim", "kim-pass");
            var screen = WaitFor("web: http://127.0.0.1:5080/ClientUserAgreement.aspx");
            Assert.DoesNotContain("menu button", screen.Text);
            // A new user sees the agreement inside the menu page's Detail with no menu button, and
            // the menu appears once they agree.
            MainThread.Run(() => Assert.IsType<WebContentPage>(((AppPage)Application.Current.MainPage).Detail));
            screen.Tap("I agree");
            WaitFor("Jane Client: Dashboard");
            MainThread.Run(() => Assert.Equal("JANE CLIENT", AppPage.mobileData.UsernameMenuItem.Title));
            SignOut();
            SignIn("kim", "kim-pass");
            // Once accepted, the agreement is skipped at the next sign-in.
            WaitFor("Jane Client: Dashboard");
        }

        [Fact]
        public void RememberMeFillsTheUserNameAfterSignOut()
        {
            SignIn("jane", "jane-pass", "Remember me");
            WaitFor("Jane Client: Dashboard");
            SignOut();
            var screen = WaitFor("User name: jane");
            Assert.Contains("Remember me [x]", screen.Text);
            // Remember me refills the user name and keeps the box ticked and the portal code
            // filled.
            Assert.Contains("Portal code: ACME", screen.Text);
        }

        [Fact]
        public void WrongPasswordKeepsTheSignInPage()
        {
            SignIn("jane", "wrong");
            WaitFor("The user name, password or portal code is not correct.");
            SignIn("", "");
            // Blank input gets its own message before any portal check.
            WaitFor("Please enter your user name.");
            MainThread.Run(() =>
            {
                Assert.False(App.IsLoggedIn);
                // After both failures the login page is still the only modal page.
                Assert.IsType<LoginPage>(FormsPlatform.ModalStack.Single());
            });
        }

        [Fact]
        public void SignOutResetsTheSessionAndClearsCookies()
        {
            SignInAsJane();
            // A session cookie exists before sign-out, which makes the empty checks below
            // meaningful.
            MainThread.Run(() => Assert.Contains(App.cookies, c => c.Key == "ASP.NET_SessionId"));
            SignOut();
            MainThread.Run(() =>
            {
                Assert.False(App.IsLoggedIn);
                Assert.Equal("", App.AuthorizationToken);
                Assert.Equal("", App.Url);
                Assert.Equal("", App.Settings.Password);
                Assert.Empty(App.cookies);
                // The WebView cookie store is cleared too, not only App.cookies.
                Assert.Null(Android.Webkit.CookieManager.Instance.GetCookie("http://127.0.0.1:5080/"));
            });
        }

        [Fact]
        public void SessionEndedOnThePortalSignsOutAtTheNextPage()
        {
            SignInAsJane();
            // The app's own session cookie is reused so the portal signs out that very session
            // from outside the app.
            var cookie = MainThread.Run(() => App.cookies.First(c => c.Key == "ASP.NET_SessionId").Value);
            var cookies = new CookieContainer();
            cookies.Add(new Cookie("ASP.NET_SessionId", cookie, "/", "127.0.0.1"));
            using (var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies }))
            {
                client.GetAsync("http://127.0.0.1:5080/Signout.aspx").Wait();
            }
            MainThread.Run(FormsPlatform.TapMenuButton);
            // The next page load finds the ended session and shows login modally over a web page.
            WaitFor("CONTACT").Tap("CONTACT");
            WaitFor("] Login");
            MainThread.Run(() =>
            {
                Assert.False(App.IsLoggedIn);
                Assert.IsType<WebContentPage>(Application.Current.MainPage);
                Assert.IsType<LoginPage>(FormsPlatform.ModalStack.Single());
            });
        }

        [Fact]
        public void SignInWaitsForBothTheLoginAndTheFingerprintStep()
        {
            WaitFor("] Login");
            string landed = null;
            var expired = false;
            MainThread.Run(() =>
            {
                // The landing URL is recorded, with null turned into an empty string so that any
                // call can be told apart from none.
                CustomWebViewRenderer.customWebView.RegisterAction(url => landed = url ?? "");
                CustomWebViewRenderer.customWebView.RegisterSessionExpiredAction(() => expired = true);
                var bridge = CustomWebViewRenderer.jsBridge;
                // The action fires only when both flags are true; setting TouchIdSuccess last is
                // what triggers it.
                bridge.TouchIdSuccess = false;
                bridge.LoginSuccess = true;
                Assert.Null(landed);
                bridge.TouchIdSuccess = true;
                Assert.NotNull(landed);

                App.IsLoggedIn = true;
                bridge.InvokeLoadTouchIdLogin("?ReturnUrl=%2fDashboard.aspx");
                // A ReturnUrl query leaves the session as it is.
                Assert.False(expired);
                Assert.True(App.IsLoggedIn);
                bridge.InvokeLoadTouchIdLogin("?Message=SessionExpired");
                // A SessionExpired message calls the expired action and clears IsLoggedIn.
                Assert.True(expired);
                Assert.False(App.IsLoggedIn);
            });
        }
    }
}
