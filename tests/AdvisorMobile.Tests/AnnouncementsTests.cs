/*
 * Tests for the announcements badge, the list and detail screens, deletion, and the stored-ID
 * helpers on App. Each test drives the app through the PhoneTest helpers, and reads the
 * announcements menu item and its PageData inside MainThread.Run. The IDs of announcements already
 * seen are stored under App keys, so they outlast a sign-out and keep the badge at zero on the
 * next sign-in.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace AdvisorMobile.Tests
{
    public class AnnouncementsTests : PhoneTest
    {
        /// <summary>
        /// Single fails the test unless exactly one menu item has the Announcements page type.
        /// </summary>
        static MenuItem Announcements() => AppPage.mobileData.MenuItems.Single(i => i.MobilePageTypeId == MobilePageType.Announcements);

        /// <summary>
        /// PageData is cast directly, so any other payload type throws instead of failing an
        /// assertion.
        /// </summary>
        static AnnouncementsData Sent() => (AnnouncementsData)Announcements().PageData;

        [Fact]
        public void UnreadCountLeavesOutAnnouncementsShownBefore()
        {
            SignInAsJane();
            MainThread.Run(() =>
            {
                var sent = Sent();
                // Before the list is opened, the badge counts every client and system announcement
                // that was sent.
                Assert.Equal(sent.ClientAnnouncements.Count() + sent.SystemAnnouncements.Count(), Announcements().Count);
            });
            // Opening the list marks everything shown as seen.
            OpenFromMenu("ANNOUNCEMENTS", "Scheduled maintenance");
            MainThread.Run(() =>
            {
                Assert.Equal(0, Announcements().Count);
                // The stored IDs come back as strings in the same order as the sent list, so the
                // sent IDs are converted with ToString before comparing.
                Assert.Equal(Sent().SystemAnnouncements.Select(a => a.Id.ToString()), App.GetAnnouncementValue("SystemAnnouncementIds"));
            });
            SignOut();
            SignInAsJane();
            // The badge stays at zero after a fresh sign-in because the seen IDs are still stored.
            MainThread.Run(() => Assert.Equal(0, Announcements().Count));
        }

        [Fact]
        public void ListAndDetailsShowBothKindsWithHtmlAsText()
        {
            SignInAsJane();
            var screen = OpenFromMenu("ANNOUNCEMENTS", "Scheduled maintenance");
            Assert.Contains("Office closed - 11/25/2026", screen.Text);
            screen.Tap("Scheduled maintenance");
            // Screen text joins a field label and its value with two spaces.
            screen = WaitFor("Message  The portal is offline on Sunday from 2 to 4 am.");
            Assert.Contains("DELETE ANNOUNCEMENT", screen.Text);
            // On a detail page the menu button leads back to the list, where the second
            // announcement is opened.
            MainThread.Run(FormsPlatform.TapMenuButton);
            WaitFor("Office closed").Tap("Office closed");
            screen = WaitFor("The office is closed on Thanksgiving.");
            // Of the two announcements, only the first one's detail page offers deletion.
            Assert.DoesNotContain("DELETE ANNOUNCEMENT", screen.Text);
        }

        [Fact]
        public void DeleteRemovesEachKindFromTheListAndThePortal()
        {
            SignIn("tom", "tom-pass");
            WaitFor("Tom Client: Holdings");
            var screen = OpenFromMenu("ANNOUNCEMENTS", "Plan update");
            screen.Tap("Plan update");
            WaitFor("DELETE ANNOUNCEMENT").Tap("DELETE ANNOUNCEMENT");
            // With absent: true, WaitFor returns once the text has gone, so the deleted item has
            // left the list.
            screen = WaitFor("Plan update", absent: true);
            screen.Tap("Scheduled maintenance");
            WaitFor("DELETE ANNOUNCEMENT").Tap("DELETE ANNOUNCEMENT");
            screen = WaitFor("Scheduled maintenance", absent: true);
            Assert.Contains("New document vault", screen.Text);

            // Signing in again reloads from the portal, which shows the deletions reached the
            // portal and not only the local list.
            SignOut();
            SignIn("tom", "tom-pass");
            WaitFor("Tom Client: Holdings");
            MainThread.Run(() =>
            {
                Assert.Empty(Sent().ClientAnnouncements);
                // Only 901 is left, so one deleted item was a system announcement and every client
                // announcement is gone.
                Assert.Equal(new[] { 901 }, Sent().SystemAnnouncements.Select(a => a.Id));
            });
        }

        [Fact]
        public void StoredIdsAreKeptAsOneCommaJoinedValue()
        {
            WaitFor("] Login");
            MainThread.Run(() =>
            {
                // No sign-in is needed; on a fresh app the key is unset and reads back as an empty
                // sequence.
                Assert.Empty(App.GetAnnouncementValue("ClientAnnouncementIds"));
                App.SaveAnnouncementKeyAsync("ClientAnnouncementIds", new List<string> { "1", "2", "2", "3" });
                // Saving joins the list with commas and keeps duplicates.
                Assert.Equal("1,2,2,3", Application.Current.Properties["ClientAnnouncementIds"]);
                // One occurrence is removed per listed ID: "2" drops one of the two 2s, "3" drops
                // 3, and "9" is absent and ignored, which leaves 1,2.
                App.RemoveAnnouncementIds("ClientAnnouncementIds", new List<string> { "2", "3", "9" });
                Assert.Equal(new[] { "1", "2" }, App.GetAnnouncementValue("ClientAnnouncementIds"));
                App.SaveAnnouncementKeyAsync("ClientAnnouncementIds", new List<string>());
                // An empty list is stored as an empty string, which reads back as one empty
                // element rather than as an empty sequence.
                Assert.Equal(new[] { "" }, App.GetAnnouncementValue("ClientAnnouncementIds"));
            });
        }
    }
}
