/*
 * Builds the app's master-detail shell, with a navigation menu as master and a navigation-wrapped
 * page as detail, all bound to one static MobileData instance. The constructor picks the first
 * detail from App.Url. An empty URL gives a blank web page, and the terms or agreement pages are
 * shown bare. Any other URL starts the menu and session-timeout requests to the mobile API and
 * wraps the page in a navigation bar. Menu taps go through SelectOrTap, which signs out, opens a
 * web page for items with a Uri, or creates a native page from the item's TargetType. The fetched
 * menu is merged into mobileData, and announcement items count entries whose ids are not in the
 * stored id lists.
 */
namespace AdvisorMobile
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Reflection;
    using AdvisorMobile.Classes;
    using AdvisorMobile.Helpers;
    using Newtonsoft.Json;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// App page.
    /// </summary>
    public partial class AppPage : MasterDetailPage
    {
        /// <summary>
        /// Kept so that later code can attach tap handlers to its list view, set or clear its
        /// selected item, and open or close it through IsPresented.
        /// </summary>
        private NavigationMenuPage menu;
        /// <summary>
        /// The binding context for the menu, the navigation bar colours and badge, and page titles;
        /// each constructor call assigns a fresh instance, so pages still holding the previous one
        /// keep it.
        /// </summary>
        public static MobileData mobileData;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvisorMobile.AppPage"/> class.
        /// </summary>
        public AppPage()
        {
            this.InitializeComponent();

            this.Icon = "menu";
            // MenuItems and UsernameMenuItem must exist before GetNavMenuInfo runs, because it
            // adds to this collection and writes into this item instead of replacing them.
            mobileData = new MobileData();
            mobileData.MenuItems = new System.Collections.ObjectModel.ObservableCollection<MenuItem>();
            mobileData.UsernameMenuItem = new UsernameMenuItem();
            this.menu = new NavigationMenuPage();
            // The binding is declared before the BindingContext is set and resolves once
            // mobileData is assigned two lines below.
            this.menu.SetBinding(VisualElement.BackgroundColorProperty, "MenuBackgroundColor");

            this.menu.BindingContext = mobileData;

            this.Master = this.menu;
            // In popover mode the menu slides over the detail and is shown or hidden only through
            // IsPresented.
            this.MasterBehavior = MasterBehavior.Popover;

            ContentPage innerPage;
            // With no URL the detail is an unwrapped web page with an empty address, and neither
            // the menu nor the timeout is fetched.
            if (App.Url == null || App.Url == "")
            {
                //Master need at least one item
                innerPage = this.CreateInnerPage("");
                this.Detail = innerPage;
            }
            else if (App.Url.ToLower().Contains("mobiletermsconditions.aspx")
                || App.Url.ToLower().Contains("clientuseragreement.aspx"))
            {
                // Terms and agreement pages are shown without a navigation bar and without calling
                // the menu API.
                innerPage = this.CreateInnerPage(App.Url);
                this.Detail = innerPage;
            }
            else
            {
                // Both calls are async void and not awaited, so the constructor sets the detail
                // before their results arrive later in mobileData and App.SessionTimeout.
                this.GetNavMenuInfo(App.Url);
                this.GetTimeout();
                // For the documents URL the detail starts blank; GetNavMenuInfo later selects the
                // Documents menu item, which opens the native DocumentsPage through SelectOrTap.
                if (App.Url.ToLower().Contains("documents.aspx"))
                {
                    //This fixes upload document navigation
                    innerPage = this.CreateInnerPage("");
                    this.Detail = this.CreateDetailPage(innerPage);
                }
                else
                {
                    innerPage = this.CreateInnerPage(App.Url);
                    this.Detail = this.CreateDetailPage(innerPage);
                }
            }

            // Every user tap on the menu list goes through SelectOrTap; ItemSelected is only
            // hooked briefly in SelectDocMenuItem.
            this.menu.listView.ItemTapped += this.ListView_ItemTapped;
        }

        /// <summary>
        /// Requests the session timeout with the stored cookies and authorization header, and keeps
        /// it only on a success status while the app is logged in and not logged out; the body must
        /// parse as an integer, so a body of 20 sets App.SessionTimeout to 20.
        /// </summary>
        public async void GetTimeout()
        {
            try
            {
                var cookieContainer = new CookieContainer();
                var handler = new HttpClientHandler { UseCookies = true, UseDefaultCredentials = true, CookieContainer = cookieContainer };
                foreach (var cookie in App.cookies)
                {
                    // Each stored cookie is scoped to the timeout endpoint so the handler sends it
                    // with this request; keys are trimmed of surrounding whitespace, and an
                    // exception from Add falls into the catch.
                    cookieContainer.Add(new Uri(App.Settings.MobileUri("/api/MobileApp/GetTimeout/")), new Cookie(cookie.Key.Trim(), cookie.Value));
                }

                using (var client = new HttpClient(handler))
                {
                    client.DefaultRequestHeaders.Add("Authorization", App.AuthorizationToken);
                    using (HttpResponseMessage response = await client.GetAsync(App.Settings.MobileUri("/api/MobileApp/GetTimeout/")))
                    {
                        // The login state is read after the response arrives, so a sign-out during
                        // the request leaves the timeout unchanged.
                        if (App.IsLoggedIn && !App.IsLoggedOut && response.IsSuccessStatusCode)
                        {
                            string content = await response.Content.ReadAsStringAsync();
                            App.SessionTimeout = JsonConvert.DeserializeObject<int>(content);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failed request or a reply that is not a number keeps the timeout it had.
            }
        }

        /// <summary>
        /// Create the detail page using the navigation page from the inner page.
        /// </summary>
        /// <returns>The detail page.</returns>
        /// <param name="innerPage">Inner page.</param>
        public Page CreateDetailPage(ContentPage innerPage)
        {
            // Each call builds a new navigation page whose bar colours and notification badge
            // follow mobileData; the previous detail is simply replaced by the caller.
            CustomNavigationPage returnPage = new CustomNavigationPage(innerPage);
            returnPage.SetBinding(NavigationPage.BarBackgroundColorProperty, new Binding("MenuBackgroundColor"));
            returnPage.SetBinding(NavigationPage.BarTextColorProperty, new Binding("MenuTextColor"));
            returnPage.SetBinding(CustomNavigationPage.NotificationCountProperty, new Binding("NotificationCount"));
            returnPage.BindingContext = mobileData;

            // The navigation page's OpenNavMenu event sets IsPresented to show the menu over the
            // detail.
            returnPage.OpenNavMenu += this.Detail_OpenNavMenu;

            return returnPage;
        }

        /// <summary>
        /// Creates a native page by reflection from the item's TargetType, passing PageData as the
        /// only constructor argument when it is present, so the type needs a matching constructor;
        /// the title is stored first so bound pages show it at once.
        /// </summary>
        private ContentPage CreateInnerPage(MenuItem menuItem)
        {
            mobileData.CurrentPageTitle = menuItem.Title;

            if (menuItem.TargetType == typeof(AnnouncementsPage))
            {
                // Opening announcements counts as user activity, and the item's badge count is
                // cleared.
                App.lastActiveTime = DateTime.Now;       
                // PageData here is the AnnouncementsData set by SetupAnnouncementMenuItem.
                AnnouncementsPage page = (AnnouncementsPage)Activator.CreateInstance(menuItem.TargetType, menuItem.PageData);
                //We will not show old - to del ann icon
                menuItem.Count = 0;
                page.SetBinding(Page.TitleProperty, nameof(mobileData.CurrentPageTitle));
                page.BindingContext = mobileData;
                return page;
            }
            else if (menuItem.TargetType.GetTypeInfo().BaseType == typeof(NotificationContentPage))
            {
                // Only types whose direct base is NotificationContentPage reach this branch,
                // because BaseType is compared rather than the whole inheritance chain.
                NotificationContentPage returnPage;
                if (menuItem.PageData != null)
                {
                    returnPage = (NotificationContentPage)Activator.CreateInstance(menuItem.TargetType, menuItem.PageData);
                }
                else
                {
                    returnPage = (NotificationContentPage)Activator.CreateInstance(menuItem.TargetType);
                }

                returnPage.SetBinding(Page.TitleProperty, "CurrentPageTitle");
                returnPage.BindingContext = mobileData;

                // The page's count events are routed to the menu item, so changes made inside the
                // page update the menu badge.
                returnPage.DecrementNotificationCountBy += menuItem.DecrementNotificationCountBy;
                returnPage.RefreshNotificationCount += menuItem.RefreshNotificationCount;

                return returnPage;
            }
            else
            {
                // Pages in this branch get no title binding or binding context from here.
                if (menuItem.PageData != null)
                {
                    return (ContentPage)Activator.CreateInstance(menuItem.TargetType, menuItem.PageData);
                }
                else
                {
                    return (ContentPage)Activator.CreateInstance(menuItem.TargetType);
                }
            }
        }

        /// <summary>
        /// Builds a web page for the given address with its title bound to the shared
        /// CurrentPageTitle.
        /// </summary>
        private ContentPage CreateInnerPage(string pageUri)
        {
            WebContentPage innerPage = new WebContentPage(pageUri);
            innerPage.SetBinding(Page.TitleProperty, nameof(mobileData.CurrentPageTitle));
            innerPage.BindingContext = mobileData;
            return innerPage;
        }

        /// <summary>
        /// Listens for item tapped events.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">MenuItem.</param>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            MenuItem item = e.Item as MenuItem;
            this.SelectOrTap(item);
        }

        /// <summary>
        /// Listens for item selected events.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">MenuItem Tapped.</param>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            MenuItem item = e.SelectedItem as MenuItem;
            this.SelectOrTap(item);
        }

        /// <summary>
        /// Shared by taps and programmatic selection; the checks run in order: sign-out by title,
        /// then Uri for a web page, then TargetType for a native page; an item with none of these
        /// only updates the title.
        /// </summary>
        private void SelectOrTap(MenuItem item)
        {
            // Toolbar items on the shell are cleared on every selection.
            this.ToolbarItems.Clear();
            if (item != null)
            {
                // Sign-out is recognised only by the exact title text.
                if (item.Title == "SIGN OUT")
                {
                    App.SignoutReset();
                    this.menu.listView.SelectedItem = null;
                    this.IsPresented = false;
                    // On Android the main page becomes a blank web page, set on the main thread;
                    // on other platforms it becomes a LoginPage built with true.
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
                else if (item.Uri != null)
                {
                    ContentPage innerPage = this.CreateInnerPage(item.Uri);
                    this.Detail = this.CreateDetailPage(innerPage);
                }
                else if (item.TargetType != null)
                {
                    ContentPage innerPage = this.CreateInnerPage(item);
                    this.Detail = this.CreateDetailPage(innerPage);
                }
            }

            // Items with child items keep the menu open and leave the title alone; leaf items set
            // the title and close the menu, matching the arrow rule in SetMenuItemArrow.
            if (item.ChildMenuItems == null || item.ChildMenuItems.Count == 0)
            {
                mobileData.CurrentPageTitle = item.Title;
                this.IsPresented = false;
            }
        }

        /// <summary>
        /// Opens the nav menu.
        /// </summary>
        private void Detail_OpenNavMenu()
        {
            this.IsPresented = true;
        }

        /// <summary>
        /// ItemSelected is attached only around this assignment so that setting SelectedItem in
        /// code runs SelectOrTap once; it relies on the event firing during the assignment, while
        /// user input otherwise goes through ItemTapped alone.
        /// </summary>
        private void SelectDocMenuItem(MenuItem docMenuItem)
        {
            this.menu.listView.ItemSelected += this.ListView_ItemSelected;
            this.menu.listView.SelectedItem = docMenuItem;
            this.menu.listView.ItemSelected -= this.ListView_ItemSelected;
        }

        /// <summary>
        /// Loads the menu definition for the signed-in user and merges it into mobileData; a
        /// redirect to the login page or any exception, including a JSON error, signs the user out
        /// just as the sign-out item does.
        /// </summary>
        private async void GetNavMenuInfo(string url)
        {
            try
            {
                var cookieContainer = new CookieContainer();
                var handler = new HttpClientHandler { UseCookies = true, UseDefaultCredentials = true, CookieContainer = cookieContainer };
                foreach (var cookie in App.cookies)
                {
                    cookieContainer.Add(new Uri(App.Settings.MobileUri("/api/MobileApp/GetNavMenuInfo")), new Cookie(cookie.Key.Trim(), cookie.Value));
                }
                using (var client = new HttpClient(handler))
                {
                    client.DefaultRequestHeaders.Add("Authorization", App.AuthorizationToken);
                    using (HttpResponseMessage response = await client.GetAsync(App.Settings.MobileUri("/api/MobileApp/GetNavMenuInfo")))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // The response's RequestMessage holds the final URI after redirects
                            // the handler followed, so a redirect to the login page is caught even
                            // though the status is success.
                            if (response.RequestMessage.RequestUri.ToString().ToLower().Contains("login.aspx"))
                            {
                                App.SignoutReset();
                                this.menu.listView.SelectedItem = null;
                                this.IsPresented = false;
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
                            else
                            {
                                string content = await response.Content.ReadAsStringAsync();
                                MobileData tempMobileData = JsonConvert.DeserializeObject<MobileData>(content);
                                // It starts as an empty item, so when no Documents item exists
                                // SelectDocMenuItem gets an item with neither Uri nor TargetType.
                                MenuItem docMenuItem = new MenuItem();

                                // Copying into the existing instance keeps every binding made in
                                // the constructor pointing at live data.
                                this.PopulateMobileData(tempMobileData);

                                foreach (MenuItem item in tempMobileData.MenuItems)
                                {
                                    // Every item starts with its normal colours; only the item
                                    // matching the current URL switches to its selected colours
                                    // below.
                                    item.CurrentBackgroundColor = item.BackgroundColor;
                                    item.CurrentTextColor = item.TextColor;
                                    item.IsExpanded = false;

                                    // Adding to the bound collection makes the item appear in the
                                    // menu list.
                                    mobileData.MenuItems.Add(item);

                                    // After this, mobileData.UpdateNotificationCount runs on every
                                    // property change of the item.
                                    item.PropertyChanged += mobileData.UpdateNotificationCount;

                                    // This runs after the subscription above, so changes made to
                                    // the item while setting up its native page reach that
                                    // handler.
                                    this.SetTargetTypeOfNativePage(item);

                                    if (item.MobilePageTypeId == MobilePageType.Documents)
                                    {
                                        docMenuItem = item;
                                    }

                                    this.SetMenuItemArrow(item);

                                    // Server URIs carry a leading slash that App.Url lacks; for
                                    // example, a url of page.aspx matches an item whose Uri is
                                    // /page.aspx.
                                    if (item.Uri == "/" + url)
                                    {
                                        mobileData.CurrentPageTitle = item.Title;
                                        item.CurrentBackgroundColor = item.SelectedBackgroundColor;
                                        item.CurrentTextColor = item.SelectedTextColor;
                                    }

                                }

                                // App.Url is the same value the constructor passed in as url.
                                if (App.Url.ToLower().Contains("documents.aspx"))
                                {
                                    this.SelectDocMenuItem(docMenuItem);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure while loading the menu ends the session by the same steps as the
                // sign-out item.
                App.SignoutReset();
                this.menu.listView.SelectedItem = null;
                this.IsPresented = false;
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
        }

        /// <summary>
        /// Copies the menu colours, the announcements and the username item's look into the shared
        /// instance; a null UsernameMenuItem or Title throws, and the caller then signs out.
        /// </summary>
        private void PopulateMobileData(MobileData newMobileData)
        {
            mobileData.Announcements = newMobileData.Announcements;
            mobileData.MenuBackgroundColor = newMobileData.MenuBackgroundColor;
            mobileData.MenuTextColor = newMobileData.MenuTextColor;
            mobileData.UsernameMenuItem.CurrentBackgroundColor = newMobileData.UsernameMenuItem.BackgroundColor;
            mobileData.UsernameMenuItem.CurrentTextColor = newMobileData.UsernameMenuItem.TextColor;
            mobileData.UsernameMenuItem.TextColor = newMobileData.UsernameMenuItem.TextColor;
            mobileData.UsernameMenuItem.Title = newMobileData.UsernameMenuItem.Title.ToUpper();
            // The date text from the server is shown after a fixed Data as of prefix.
            mobileData.UsernameMenuItem.EnterpriseAsOfDate = "Data as of " + newMobileData.UsernameMenuItem.EnterpriseAsOfDate;
        }

        /// <summary>
        /// The arrow shows only when the item has child items.
        /// </summary>
        private void SetMenuItemArrow(MenuItem menuItem)
        {
            if (menuItem.ChildMenuItems == null || menuItem.ChildMenuItems.Count == 0)
            {
                menuItem.ArrowIconVisible = false;
            }
            else
            {
                menuItem.ArrowIconVisible = true;
            }
        }

        /// <summary>
        /// Only Announcements and Documents items are given native page types here; other items
        /// keep the Uri or TargetType they arrived with.
        /// </summary>
        private void SetTargetTypeOfNativePage(MenuItem menuItem)
        {
            switch (menuItem.MobilePageTypeId)
            {
                case MobilePageType.Announcements:
                    // PageData arrives as untyped JSON, so it is turned back into text and parsed
                    // as AnnouncementsData; a null PageData throws and leads to sign-out.
                    AnnouncementsData announcementsData = JsonConvert.DeserializeObject<AnnouncementsData>(menuItem.PageData.ToString());
                    menuItem.TargetType = typeof(AnnouncementsPage);
                    this.SetupAnnouncementMenuItem(menuItem, announcementsData);
                    break;
                case MobilePageType.Documents:
                    menuItem.TargetType = typeof(DocumentsPage);
                    // The Documents item's count is pushed into mobileData at once, as if its
                    // Count property had just changed.
                    mobileData.UpdateNotificationCount(menuItem, new System.ComponentModel.PropertyChangedEventArgs("Count"));
                    break;
            }
        }

        /// <summary>
        /// Sets up the announcement menu item.
        /// </summary>
        /// <param name="menuItem">Menu item.</param>
        /// <param name="announcementsData">Announcements data.</param>
        private void SetupAnnouncementMenuItem(MenuItem menuItem, AnnouncementsData announcementsData)
        {
            // The typed data replaces the raw JSON so that CreateInnerPage can pass it to the
            // AnnouncementsPage constructor.
            menuItem.PageData = announcementsData;

            if (announcementsData != null)
            {
                //updated notification count 
                var clientAnnouncementIds = App.GetAnnouncementValue("ClientAnnouncementIds");
                var systemAnnouncementIds = App.GetAnnouncementValue("SystemAnnouncementIds");

                // Announcements whose id is not in the stored list add one to the badge, and
                // matched ids are struck from the local copy; with stored ids 1 and 2 and
                // announcements 2 and 3, Count rises by 1 and only 1 is left over.
                foreach (ClientAnnouncementData announcement in announcementsData.ClientAnnouncements)
                {
                    if ( clientAnnouncementIds == null || !clientAnnouncementIds.Contains(Convert.ToString(announcement.Id)))
                    {
                        menuItem.Count++;
                    }
                    else
                    {
                        // The id is known to be present from the Contains check, so index is
                        // valid; only its first occurrence is removed.
                        var index = clientAnnouncementIds.IndexOf(clientAnnouncementIds.Where(id =>
                                                               id == Convert.ToString(announcement.Id)).FirstOrDefault());
                        clientAnnouncementIds.RemoveAt(index);
                    }

                    announcement.Type = "client";
                    // Removing an announcement from the list view rebuilds the sequence without
                    // it; Except is deferred and also drops any duplicates.
                    announcement.RemoveFromListView += (obj) =>
                    {
                        List<ClientAnnouncementData> clientAnnouncementData = new List<ClientAnnouncementData>();
                        clientAnnouncementData.Add(announcement);
                        announcementsData.ClientAnnouncements =
                            announcementsData.ClientAnnouncements.Except(clientAnnouncementData);
                    };
                }

                // The ids left over match no current announcement and are passed to
                // App.RemoveAnnouncementIds.
                if (clientAnnouncementIds != null)
                {
                    App.RemoveAnnouncementIds("ClientAnnouncementIds", clientAnnouncementIds);
                }

                // System announcements follow the same rule and add to the same Count as client
                // announcements.
                foreach (SystemAnnouncementData announcement in announcementsData.SystemAnnouncements)
                {
                    if (systemAnnouncementIds == null || !systemAnnouncementIds.Contains(Convert.ToString(announcement.Id)))
                    {
                        menuItem.Count++;
                    }
                    else
                    {
                        var index = systemAnnouncementIds.IndexOf(systemAnnouncementIds.Where(id =>
                                                               id == Convert.ToString(announcement.Id)).FirstOrDefault());
                        systemAnnouncementIds.RemoveAt(index);
                    }

                    announcement.Type = "system";
                    announcement.RemoveFromListView += (obj) =>
                    {
                        List<SystemAnnouncementData> systemAnnouncementData = new List<SystemAnnouncementData>();
                        systemAnnouncementData.Add(announcement);
                        announcementsData.SystemAnnouncements =
                            announcementsData.SystemAnnouncements.Except(systemAnnouncementData);
                    };
                }

                // The leftover system ids are passed to App.RemoveAnnouncementIds only when a
                // stored list was found.
                if (systemAnnouncementIds != null)
                {
                    App.RemoveAnnouncementIds("SystemAnnouncementIds", systemAnnouncementIds);
                }

            }


        }
    }
}
