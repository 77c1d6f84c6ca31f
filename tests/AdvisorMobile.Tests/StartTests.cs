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
    }
}
