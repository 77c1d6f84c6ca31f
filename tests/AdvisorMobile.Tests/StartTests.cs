/*
 * Runs the app end to end through PhoneTest helpers that wait for visible text, tap elements and
 * run checks on the UI thread. One test checks that a fresh launch shows the sign-in web page
 * modally over the main page. The other signs in on a tablet and filters the document list by a
 * label.
 */
using System.Linq;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace AdvisorMobile.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void LauncherOpensTheSignInPageOverTheMainPage()
        {
            WaitFor("web: http://127.0.0.1:5080/Login.aspx");
            MainThread.Run(() =>
            {
                Assert.Equal("http://127.0.0.1:5080", App.Settings.BaseAddress);
                Assert.IsType<AppPage>(Application.Current.MainPage);
                Assert.IsType<WebContentPage>(((AppPage)Application.Current.MainPage).Detail);
                // Single() fails unless exactly one modal page is open.
                var login = Assert.IsType<LoginPage>(FormsPlatform.ModalStack.Single());
                Assert.Equal("/Login.aspx", ((Views.CustomWebView)login.Content).Uri);
            });
        }

        [Fact]
        public void StartsOnATabletAndReachesTheLabelFilter()
        {
            Phone.IsTablet = true;
            // The restart comes after the flag so the relaunch sees the tablet idiom asserted
            // below.
            Restart();
            SignInAsJane();
            MainThread.Run(() =>
            {
                Assert.Equal(TargetIdiom.Tablet, Device.Idiom);
                Assert.Equal(1280, App.ScreenWidth);
                Assert.Equal(744, App.ScreenHeight);
            });
            OpenFromMenu("DOCUMENTS", "-- Documents --").Tap("{FontAwesome:f0b0}");
            WaitFor("0 Selected").Tap("Planning");
            WaitFor("1 Selected").Tap("Apply");
            WaitFor("Investment Policy.pdf");
            // Waits until the docx name disappears, then checks the returned element still lists
            // the pdf.
            Assert.Contains("Investment Policy.pdf", WaitFor("Welcome Letter.docx", absent: true).Text);
        }
    }
}
