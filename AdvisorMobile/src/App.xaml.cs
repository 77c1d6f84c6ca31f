/*
 * Holds app-wide static state: settings read from an embedded JSON resource, login and session
 * flags, the auth token, and announcement ids kept in Application.Current.Properties. The
 * constructor loads settings before building AppPage, so Settings is set before AppPage is built.
 * PerformSessionTimeOut measures the time since lastActiveTime against SessionTimeout. Once that
 * is exceeded, it calls SignoutReset and replaces the main page with a LoginPage. Announcement ids
 * are stored as one comma-joined string per key: GetAnnouncementValue splits that string, and
 * SaveAnnouncementKeyAsync joins the list and saves it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Microsoft.Azure.Mobile;
using Microsoft.Azure.Mobile.Analytics;
using Microsoft.Azure.Mobile.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AdvisorMobile
{
    public partial class App : Application
    {
        public static AdvisorMobileSettings Settings { get; set; }

        public static int ScreenWidth { get; set; }

        public static int ScreenHeight { get; set; }

        public static bool IsLoggedIn { get; set; }

        public static bool IsLoggedOut { get; set; }

        public static bool AppForceClosed { get; set; }

        public static bool ConnectionLost { get; set; }

        public static string Url { get; set; }

        public static string BiometricType { get; set; }

        public static int SessionTimeout { get; set; }

        public static string AuthorizationToken { get; set; }

        public static string PortalCode { get; set; }

        /// <summary>
        /// The default DateTime.MinValue makes the elapsed time huge, so any timeout check made
        /// against it signs the user out.
        /// </summary>
        public static DateTime lastActiveTime { get; set; }
        
        public static DocumentFilterSettings FilterSettings { get; set; }

        public static List<KeyValuePair<string, string>> cookies = new List<KeyValuePair<string, string>>();

        public App()
        {
            InitializeComponent();
            LoadConfiguration();
            MainPage = new AppPage();

            MobileCenter.Start("android=ANDROID_APP_SECRET_PLACEHOLDER;" +
                   "ios=IOS_APP_SECRET_PLACEHOLDER",typeof(Analytics),typeof(Crashes));
        }

        protected override void OnStart()
        {
            lastActiveTime = new DateTime();
            SessionTimeout = 0;
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            PerformSessionTimeOut();
        }

        /// <summary>
        /// Acts only when the user is logged in and not logged out, the main page is a
        /// MasterDetailPage, and its detail is a CustomNavigationPage rooted at DocumentsPage or
        /// AnnouncementsPage; noDetailPageCheck skips only the root test. SessionTimeout is in
        /// minutes. For example, last active at 10:00, a timeout of 15 and now 10:20 give 20 &gt;
        /// 15, so the session is reset.
        /// </summary>
        public static void PerformSessionTimeOut(bool noDetailPageCheck = false)
        {
            if (IsLoggedIn && !IsLoggedOut)
            {
                var masterDetailPage = Current.MainPage as MasterDetailPage;
                if (masterDetailPage != null)
                {
                    var navPage = masterDetailPage.Detail as CustomNavigationPage;
                    if ((navPage != null && (navPage.RootPage is DocumentsPage || navPage.RootPage is AnnouncementsPage)) || noDetailPageCheck)
                    {
                        if ((DateTime.Now - lastActiveTime).TotalMinutes > SessionTimeout)
                        {
                            SignoutReset();
                            Application.Current.MainPage = new LoginPage(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Settings must already be loaded, since its credentials are cleared. Setting IsLoggedOut
        /// to true blocks PerformSessionTimeOut until it is set back to false.
        /// </summary>
        public static void SignoutReset()
        {
            Url = "";
            PortalCode = "";
            IsLoggedIn = false;
            IsLoggedOut = true;
            AuthorizationToken = "";
            Settings.Username = "";
            Settings.Password = "";
            FilterSettings = null;
            lastActiveTime = new DateTime();
            SessionTimeout = 0;
        }

        /// <summary>
        /// If the resource is missing, the stream is null and the StreamReader constructor throws.
        /// </summary>
        private void LoadConfiguration()
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;
            var stream = assembly.GetManifestResourceStream("AdvisorMobile.config.json");

            using (var reader = new StreamReader(stream))
            {
                var contents = reader.ReadToEnd();
                Settings = JsonConvert.DeserializeObject<AdvisorMobileSettings>(contents);
            }
        }

        /// <summary>
        /// A stored empty string splits into a list with one empty entry.
        /// </summary>
        public static List<string> GetAnnouncementValue(string announcementKey)
        {
            if (Application.Current.Properties.ContainsKey(announcementKey))
            {
                return new List<string>(Application.Current.Properties[announcementKey].ToString().Split(','));
            }
            else
            {
                return new List<string>();
            }
        }

        public static async void SaveAnnouncementKeyAsync(string announcementKey, List<string> announcementsValue)
        {
			var joined = string.Join(",", announcementsValue);
			Application.Current.Properties[announcementKey] = joined;

            await Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Removes one matching entry per id. An absent id gives null, IndexOf returns -1, and the
        /// id is skipped. For example, stored 1,2,2,3 with ids 2,4 leaves 1,2,3.
        /// </summary>
        public static void RemoveAnnouncementIds(string announcementKey, List<string> idsToRemove)
        {
            var keyValue = GetAnnouncementValue(announcementKey);
            foreach (var announcementId in idsToRemove)
            {
                var index = keyValue.IndexOf(keyValue.Where(id => id == announcementId).FirstOrDefault());
                if (index != -1)
                {
                    keyValue.RemoveAt(index);
                }
            }

            SaveAnnouncementKeyAsync(announcementKey, keyValue);
        }
    }
}
