/*
 * Shows one announcement as a full-page list of title and value rows, with a red delete label
 * beneath it when the announcement's data allows deletion. The constructor puts the list in row 0
 * of a one-column grid and adds a second row only for deletable items. Tapping the label deletes
 * through AnnouncementData, removes the item from its list view, then pops this page.
 */
using System;
using AdvisorMobile.Classes;
using AdvisorMobile.Views;
using Xamarin.Forms;

namespace AdvisorMobile
{
    public class AnnouncementInfoPage : ContentPage
    {
        /// <summary>
        /// Kept so the tap handler reaches the same AnnouncementData the layout was built from.
        /// </summary>
        AnnouncementInfoList announcement;

        public AnnouncementInfoPage(AnnouncementInfoList announcement)
        {
            this.announcement = announcement; 
            this.BackgroundColor = Color.WhiteSmoke;

            // Starts with a single star row. If the delete row of weight 1 is added, the list
            // keeps 12 of 13 shares, e.g. 600 of 650 units of height.
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(12, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            var list = new ListView 
            { 
                HasUnevenRows = true, 
                ItemTemplate = new DataTemplate (typeof(InfoCell)), 
                ItemsSource = announcement, 
                SeparatorVisibility = SeparatorVisibility.None 
            };
            // Selection is cleared after each tap so a tapped row does not stay highlighted; these
            // rows are display only.
            list.ItemTapped += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
            list.BackgroundColor = Color.WhiteSmoke;

            grid.Children.Add(list, 0, 0);

            if (announcement.AnnouncementData.CanDelete)
            {
                grid.RowDefinitions.Add(new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)});
                grid.Children.Add (CreateDeleteGrid (), 0, 1);
            }


            this.Content = grid;
        }

        private Grid CreateDeleteGrid ()
        {
            Grid grid = new Grid ();

            grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

            var label = new Label ();
            label.Text = "DELETE ANNOUNCEMENT";
            label.TextColor = Color.Red;
            label.VerticalOptions = LayoutOptions.Center;
            label.HorizontalOptions = LayoutOptions.Center;
            var tapGesture = new TapGestureRecognizer ();
            tapGesture.Tapped += TappedGestureRecognizer_Tapped;
            label.GestureRecognizers.Add (tapGesture);


            grid.Children.Add (label);
            grid.VerticalOptions = LayoutOptions.Center;
            grid.HorizontalOptions = LayoutOptions.Center;

            return grid;
        }

        /// <summary>
        /// The delete call is chosen by Type, and the item is dropped from its list view before the
        /// page pops back.
        /// </summary>
        void TappedGestureRecognizer_Tapped (object sender, EventArgs e)
        {
            if (announcement.AnnouncementData.Type == "client")
            {
                AnnouncementData.DeleteClientAnnouncement (announcement.AnnouncementData);
            }
            else
            {
                AnnouncementData.DeleteSystemAnnouncement (announcement.AnnouncementData);
            }

            announcement.AnnouncementData.RemoveFromListView (announcement.AnnouncementData);
            this.Navigation.PopAsync ();
        }
    }
}
