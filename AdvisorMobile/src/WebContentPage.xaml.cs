/*
 * Shows a CustomWebView for the given address when a user is logged in; otherwise it pushes a
 * LoginPage modally on the main thread. When showing content, it sets IsLoggedOut to false, which
 * lets App.PerformSessionTimeOut act again. It also connects the web view's callbacks: reported
 * URLs go to a LoginPage's RefreshWebContent, session expiry returns to login, and back goes to
 * AppPage.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.Azure.Mobile;
using Microsoft.Azure.Mobile.Analytics;
using Microsoft.Azure.Mobile.Crashes;

using static AdvisorMobile.App;
using AdvisorMobile.Views;
using AdvisorMobile.Helpers;

namespace AdvisorMobile
{
    public partial class WebContentPage : ContentPage
    {
        CustomWebView customWebView;
        public WebContentPage(string pageUri)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();

            if (!IsLoggedIn)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var loginPage = new LoginPage(false);
                    await Navigation.PushModalAsync(loginPage, true);
                });
            }
            else
            {
                customWebView = new CustomWebView(pageUri);
                IsLoggedOut = false;
                Content = customWebView;
                // Not displayed here; kept only so that URLs reported by the web view can be
                // passed to RefreshWebContent.
                var tokenRefreshLoginPage = new LoginPage();

                customWebView.RegisterAction(url =>
                {
                    tokenRefreshLoginPage.RefreshWebContent(url);
                });

                customWebView.RegisterSessionExpiredAction(() =>
                {
                    RedirectToLoginPage();
                });

                customWebView.RegisterBackAction(() =>
                {
                    RedirectToDashboard();
                });
            }
        }

        /// <summary>
        /// On Android the swap goes through the main thread and a new WebContentPage, which shows
        /// the login page only when IsLoggedIn is false. On other platforms, LoginPage(true)
        /// replaces the main page directly.
        /// </summary>
        private void RedirectToLoginPage()
        {
            if (Device.RuntimePlatform == "Android")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = new WebContentPage("");
                });
            }
            else
            {
                Application.Current.MainPage = new LoginPage(true);
            }
        }

        private void RedirectToDashboard()
        {
            if (Device.RuntimePlatform == "Android")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = new AppPage();
                });
            }
            else
            {
                Application.Current.MainPage = new AppPage();
            }
        }

        public CustomWebView CustomWebView
        {
            get { return customWebView;  }
        }
    }
}
