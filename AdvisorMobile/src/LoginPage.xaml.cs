/*
 * Shows the site's login or sign-out page in a web view; when that view reports a URL, it records
 * the login state, closes any open modal page and replaces the app's main page. A URL of
 * MobileViewAsClient.aspx gets a WebContentPage whose own web view reports back into
 * RefreshWebContent, so navigation keeps cycling through this handler. Any other URL opens
 * AppPage.
 */
using System;
using AdvisorMobile.Helpers;
using AdvisorMobile.Views;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace AdvisorMobile
{
	public partial class LoginPage : ContentPage
	{
		CustomWebView webview;
		public LoginPage ()
		{
		}
		public LoginPage (Boolean logout)
		{
			InitializeComponent ();
			// Only the "standard" application clears its portal code, in both the settings and the
			// App copy.
			if (App.Settings.Application == "standard") {
				App.Settings.PortalCode = "";
				App.PortalCode = "";
			}
			if (logout) {
				webview = new CustomWebView ("/Signout.aspx");
			}
			else {
				webview = new CustomWebView ("/Login.aspx");
			}
			Content = webview;
			webview.RegisterAction(url => {
				RefreshWebContent(url);
			});
		}
		public async void RefreshWebContent(string url)
		{
			
			// An empty URL keeps the previous App.Url, so the platform step below reuses whatever
			// was stored last.
			if (!String.IsNullOrEmpty (url))
			{
				App.IsLoggedIn = true;
				App.Url = url;
			}
			if (Navigation.ModalStack.Count > 0)
			{
				await Navigation.PopModalAsync ();
			}
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					RefreshAndroidWebContent(App.Url);
					break;
				default:
					RefreshiOSWebContent(App.Url);
					break;
			}
        }
		void RefreshAndroidWebContent(string url)
		{
			if (url == "MobileViewAsClient.aspx")
			{
				// Android builds and swaps the page on the main thread; the iOS path does it
				// directly.
				Device.BeginInvokeOnMainThread(() =>
					{
						WebContentPage webPage = new WebContentPage(url);
						webPage.CustomWebView.RegisterAction(newurl => 
							{
								RefreshWebContent(newurl);
							});
						Application.Current.MainPage = webPage;
					});
			}
			else
			{
				Device.BeginInvokeOnMainThread(() =>
					{
						Application.Current.MainPage = new AppPage();
					});
			}
		}
		void RefreshiOSWebContent(string url)
		{
			// Only the iOS path checks for a missing URL, and sends the user back to a sign-out
			// page.
			if (url == null || url == "")
			{
				Application.Current.MainPage = new LoginPage(true);
			}
			else if (url == "MobileViewAsClient.aspx")
			{
				WebContentPage webPage = new WebContentPage(url);
				webPage.CustomWebView.RegisterAction(newurl => 
					{
						RefreshWebContent(newurl);
					});
				Application.Current.MainPage = webPage;
			}
			else
			{
				Application.Current.MainPage = new AppPage();
			}
		}
	}
}
