using System.Collections.Generic;
using System.Linq;
using AdvisorMobile.Classes;
using Xamarin.Forms;

namespace AdvisorMobile
{
    /// <summary>
    /// Lists the client and system announcements of the menu item. The ids shown are stored, so
    /// the next sign-in counts only announcements that were not shown before.
    /// </summary>
    public class AnnouncementsPage : ContentPage
    {
        AnnouncementsData announcementsData;
        ListView listView;

        public AnnouncementsPage(AnnouncementsData announcementsData)
        {
            this.announcementsData = announcementsData;
            NavigationPage.SetBackButtonTitle(this, "");
            this.BackgroundColor = Color.WhiteSmoke;

            var cell = new DataTemplate(typeof(TextCell));
            cell.SetBinding(TextCell.TextProperty, "Title");
            cell.SetBinding(TextCell.DetailProperty, "PostedDate");
            this.listView = new ListView { ItemTemplate = cell, BackgroundColor = Color.WhiteSmoke };
            this.listView.ItemTapped += (sender, e) =>
            {
                this.listView.SelectedItem = null;
                var announcement = (AnnouncementData)e.Item;
                this.Navigation.PushAsync(new AnnouncementInfoPage(new AnnouncementInfoList(announcement)) { Title = announcement.Title });
            };
            this.Content = this.listView;

            App.SaveAnnouncementKeyAsync("ClientAnnouncementIds", announcementsData.ClientAnnouncements.Select(x => x.Id.ToString()).ToList());
            App.SaveAnnouncementKeyAsync("SystemAnnouncementIds", announcementsData.SystemAnnouncements.Select(x => x.Id.ToString()).ToList());
        }

        /// <summary>
        /// The list is read again each time, so an announcement deleted on the info page is gone.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.listView.ItemsSource = new List<AnnouncementData>(this.announcementsData.ClientAnnouncements)
                .Concat(this.announcementsData.SystemAnnouncements).ToList();
        }
    }
}
