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
                var login = Assert.IsType<LoginPage>(FormsPlatform.ModalStack.Single());
                Assert.Equal("/Login.aspx", ((Views.CustomWebView)login.Content).Uri);
            });
        }

        [Fact]
        public void PortalUrlsJoinTheBaseAddressAndThePath()
        {
            var settings = new AdvisorMobileSettings { BaseAddress = "http://127.0.0.1:5080/" };
            Assert.Equal("http://127.0.0.1:5080/api/MobileApp/GetTimeout/", settings.MobileUri("/api/MobileApp/GetTimeout/"));
            Assert.Equal("http://127.0.0.1:5080/MobileViewAsClient.aspx", settings.MobileUri("MobileViewAsClient.aspx"));
            Assert.Equal("http://127.0.0.1:5080/", settings.MobileUri(""));
            Assert.Equal("http://127.0.0.1:5080/DocumentPreview.aspx?Id=1&Height=2", settings.MobileUri("/DocumentPreview.aspx?Id=1&Height=2"));
        }
    }
}
