/*
 * Tests the menu page (badges, status bar colours, expanding parents and highlighting), the
 * documents list with search, sort, folders, details, preview and unread counts, and the label
 * filter. Two tests call the classes directly: one for the menu total and one for the sort icon.
 * Screen checks use WaitFor and Tap on the rendered text, and state checks read AppPage.mobileData
 * inside MainThread.Run.
 */
using System.Collections.ObjectModel;
using System.Linq;
using AdvisorMobile.Classes;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace AdvisorMobile.Tests
{
    public class MenuAndDocumentsTests : PhoneTest
    {
        /// <summary>
        /// Single fails the test unless exactly one menu item has this title.
        /// </summary>
        static MenuItem Item(string title) => AppPage.mobileData.MenuItems.Single(i => i.Title == title);

        /// <summary>
        /// An item counts as highlighted when its current background equals its selected
        /// background.
        /// </summary>
        static string[] Highlighted() => AppPage.mobileData.MenuItems.Where(i => i.CurrentBackgroundColor == i.SelectedBackgroundColor).Select(i => i.Title).ToArray();

        [Fact]
        public void MenuShowsTheUserItemsBadgesAndExpandsChildren()
        {
            SignIn("jane", "jane-pass");
            var screen = WaitFor("{FontAwesome:f111}");
            Assert.Contains("[MainActivity] status bar #1F3A5A, light icons", screen.Text);
            var total = MainThread.Run(() => Item("DOCUMENTS").Count + Item("ANNOUNCEMENTS").Count);
            // The badge on the menu button shows the sum of the documents and announcements
            // counts.
            Assert.Contains($"{{FontAwesome:f111}}{{FontAwesome:{total}}}) DASHBOARD", screen.Text);
            MainThread.Run(() => AppPage.mobileData.MenuBackgroundColor = "#F0F0F0");
            // A light menu background switches the status bar to dark icons, while the default
            // dark colour uses light icons.
            WaitFor("status bar #F0F0F0, dark icons");
            MainThread.Run(FormsPlatform.TapMenuButton);
            screen = WaitFor("Data as of 12/11/2026");
            Assert.Contains("JANE CLIENT", screen.Text);

            screen.Tap("ACCOUNTS");
            screen = WaitFor("HOLDINGS");
            MainThread.Run(() =>
            {
                // Tapping a parent inserts its children right after it, so HOLDINGS is fourth, and
                // only the parent is highlighted.
                Assert.Equal(new[] { "DASHBOARD", "ACCOUNTS", "TRANSACTIONS", "HOLDINGS", "DOCUMENTS" }, AppPage.mobileData.MenuItems.Take(5).Select(i => i.Title));
                Assert.Equal(new[] { "ACCOUNTS" }, Highlighted());
            });
            screen.Tap("HOLDINGS");
            WaitFor("Jane Client: Holdings");
            MainThread.Run(FormsPlatform.TapMenuButton);
            WaitFor("== menu ==").Tap("ACCOUNTS");
            WaitFor("HOLDINGS", absent: true);
            // Tapping an expanded parent collapses it, and the highlight moves from the child page
            // that was shown back to the parent.
            MainThread.Run(() => Assert.Equal(new[] { "ACCOUNTS" }, Highlighted()));

            // A menu that ends with a parent: its last child highlighted, then the parent collapsed.
            MainThread.Run(() => AppPage.mobileData.MenuItems.Move(1, AppPage.mobileData.MenuItems.Count - 1));
            // After the move the parent is the last item, so its children are added at the end of
            // the collection.
            WaitFor("== menu ==").Tap("ACCOUNTS");
            WaitFor("HOLDINGS").Tap("HOLDINGS");
            WaitFor("Jane Client: Holdings");
            MainThread.Run(FormsPlatform.TapMenuButton);
            WaitFor("== menu ==").Tap("ACCOUNTS");
            WaitFor("HOLDINGS", absent: true);
            MainThread.Run(() => Assert.Equal(new[] { "ACCOUNTS" }, Highlighted()));
        }

        [Fact]
        public void MenuItemWithAUrlOpensItsPage()
        {
            SignInAsJane();
            var screen = OpenFromMenu("CONTACT", "Adam Advisor");
            Assert.Contains(") CONTACT ==", screen.Text);
            Assert.Contains("web: http://127.0.0.1:5080/Contact.aspx", screen.Text);
        }

        [Fact]
        public void DocumentsListSearchSortFoldersDetailsAndPreview()
        {
            SignInAsJane();
            var screen = OpenFromMenu("DOCUMENTS", "-- Documents --");
            Assert.Contains("-- Folders --", screen.Text);
            Assert.Contains("{renvovel-custom:Y}", screen.Text);

            screen.Type("search", "statement");
            // A search result replaces the folders section and lists the matching folder.
            screen = WaitFor("-- Folders --", absent: true);
            Assert.Contains("Statements  Folder", screen.Text);
            // The text deleted faster than the portal answers: the last text's documents stay.
            MainThread.Run(() =>
            {
                for (var length = "statement".Length - 1; length >= 0; length--)
                {
                    screen.Type("search", "statement".Substring(0, length));
                }
            });
            WaitFor("Welcome Letter.docx");
            // Settle gives any late portal answers time to arrive before the screen is read again.
            Phone.Settle(1000);
            Assert.Contains("Welcome Letter.docx", Screen.Read().Text);
            screen.Type("search", "zzz");
            // A search with no match shows the empty-result message.
            screen = WaitFor("There are no matching documents.");
            screen.Type("search", "");
            WaitFor("-- Documents --").Tap("{renvovel-custom:Y}");
            WaitFor("[action sheet]").Tap("Sort by Name Ascending");
            screen = WaitFor("{renvovel-custom:V}");
            // The new sort order changes the sort icon and puts the names in ascending order.
            Assert.True(screen.Text.IndexOf("Investment Policy.pdf") < screen.Text.IndexOf("Welcome Letter.docx"));

            screen.Tap("Tax Documents");
            screen = WaitFor("TAX DOCUMENTS ==");
            // A folder opens with the sort chosen on the list above it.
            Assert.Contains("{renvovel-custom:V}", screen.Text);
            Assert.True(screen.Text.IndexOf("1099 Form 2025.pdf") < screen.Text.IndexOf("Tax Summary 2025.xlsx"));
            // The counts are captured before an unread document is opened.
            var before = MainThread.Run(() => (Item("DOCUMENTS").Count, AppPage.mobileData.NotificationCount));
            // Tapping one element after the file name opens the details, which show the posted
            // date and the labels.
            screen.Tap(screen.Find("1099 Form 2025.pdf") + 1);
            Assert.Contains("Labels  Tax", WaitFor("Posted  2026-02-20").Text);
            MainThread.Run(FormsPlatform.TapMenuButton);
            WaitFor("TAX DOCUMENTS ==").Tap("1099 Form 2025.pdf");
            WaitFor("Form 1099 for 2025.");
            MainThread.Run(() =>
            {
                // Opening the preview marks the document read, so the menu item count and the
                // total each drop by one.
                Assert.Equal(before.Item1 - 1, Item("DOCUMENTS").Count);
                Assert.Equal(before.Item2 - 1, AppPage.mobileData.NotificationCount);
            });
            MainThread.Run(FormsPlatform.TapMenuButton);
            WaitFor("TAX DOCUMENTS ==").Type("search", "1099");
            Phone.Settle();
            // Loading the same document again through a new search does not lower the count a
            // second time.
            MainThread.Run(() => Assert.Equal(before.Item1 - 1, Item("DOCUMENTS").Count));
        }

        [Fact]
        public void LabelFilterAppliesAndClears()
        {
            SignInAsJane();
            var screen = OpenFromMenu("DOCUMENTS", "-- Documents --");
            screen.Tap("{FontAwesome:f0b0}");
            screen = WaitFor("0 Selected");
            // Apply stays disabled until at least one label is chosen.
            Assert.Contains("Apply (disabled)", screen.Text);
            screen.Tap("Planning");
            screen = WaitFor("1 Selected");
            Assert.Contains("] Clear", screen.Text);
            screen.Tap("Tax");
            WaitFor("2 Selected").Tap("ALL");
            WaitFor("ALL (bg #FF2EA2D7)").Tap("Apply");
            // Waits for the filter page to close before the redrawn list is read.
            screen = WaitFor("{FontAwesome:f00c}) DOCUMENTS", absent: true);
            screen = WaitFor("{FontAwesome:f00c}");
            // With ALL, a document must carry both labels, and none does.
            Assert.Contains("There are no matching documents.", screen.Text);
            MainThread.Run(() => Assert.True(App.FilterSettings.AllButtonClicked));

            screen.Tap("{FontAwesome:f00c}");
            WaitFor("2 Selected").Tap("ANY");
            WaitFor("ANY (bg #FF2EA2D7)").Tap("Apply");
            screen = WaitFor("Investment Policy.pdf");
            // With ANY, a document with either label is listed, and documents without one are left
            // out.
            Assert.DoesNotContain("Welcome Letter.docx", screen.Text);

            screen.Tap("{FontAwesome:f00c}");
            WaitFor("2 Selected").Tap("Back");
            screen = WaitFor("Welcome Letter.docx");
            Assert.Contains("{FontAwesome:f0b0}", screen.Text);
            // Back from the filter clears the chosen labels and shows the filter icon again.
            MainThread.Run(() => Assert.Empty(App.FilterSettings.DocumentLabel));
        }

        [Fact]
        public void MenuTotalAddsEachItemsCappedCount()
        {
            var data = new MobileData { MenuItems = new ObservableCollection<MenuItem> { new MenuItem { Count = 150 }, new MenuItem { Count = 3 } } };
            // The handler is wired on the first item only, yet the total also counts the second
            // item.
            data.MenuItems[0].PropertyChanged += data.UpdateNotificationCount;
            data.MenuItems[0].DecrementNotificationCountBy(60);
            Assert.Equal(39, data.MenuItems[0].Count);
            // 150 less 60 would be 90, but the item ends at 39, which is 99 less 60; the total 42
            // is that 39 plus the second item's 3.
            Assert.Equal(42, data.NotificationCount);
        }

        [Theory]
        [InlineData("PostDate,Asc", "X")]
        [InlineData("PostDate,Desc", "Y")]
        [InlineData("FileName,Asc", "V")]
        [InlineData("FileName,Desc", "W")]
        [InlineData("FileType,Desc", "Z")]
        public void SortIconFollowsTheColumnAndOrder(string sort, string icon)
        {
            // The icon depends only on the sort string; the other two arguments are null and empty
            // here.
            Assert.Equal(icon, new DocumentSectionSearch(null, "", sort).SortIcon);
        }

        [Fact]
        public void ApplyReloadsOnlyWhenTheSelectionChanged()
        {
            SignInAsJane();
            var screen = OpenFromMenu("DOCUMENTS", "-- Documents --");
            screen.Tap("{FontAwesome:f0b0}");
            WaitFor("0 Selected").Tap("Tax");
            WaitFor("1 Selected").Tap("Apply");
            screen = WaitFor("{FontAwesome:f00c}");
            // Leaf returns the DocumentsPage inside the last pushed page, so the test can read its
            // filter.
            var page = MainThread.Run(() => (DocumentsPage)FormsPlatform.Leaf(FormsPlatform.Pages.Last()));
            var trigger = MainThread.Run(() => page.labelFilter.FilterTrigger);

            screen.Tap("{FontAwesome:f00c}");
            WaitFor("1 Selected").Tap("Apply");
            WaitFor("{FontAwesome:f00c}");
            // Applying the same selection again leaves FilterTrigger unchanged.
            MainThread.Run(() => Assert.Equal(trigger, page.labelFilter.FilterTrigger));

            screen = Screen.Read();
            screen.Tap("{FontAwesome:f00c}");
            screen = WaitFor("1 Selected");
            screen.Tap("Tax");
            WaitFor("0 Selected").Tap("Planning");
            WaitFor("1 Selected").Tap("Apply");
            WaitFor("Investment Policy.pdf");
            // Swapping one label for another keeps one selected, yet FilterTrigger changes and the
            // list reloads.
            MainThread.Run(() => Assert.NotEqual(trigger, page.labelFilter.FilterTrigger));
        }
    }
}
