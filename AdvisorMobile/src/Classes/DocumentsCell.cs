using System;
using Xamarin.Forms;
using Microsoft.Azure.Mobile.Analytics;

namespace AdvisorMobile.Classes
{
    /// <summary>
    /// Row for a file or a folder. Columns 0.1/0.5/6/0.5 star hold the unread bar, the icon, the
    /// text and the action icon. The third row is a hairline separator across all four columns.
    /// </summary>
    public class DocumentsCell : ViewCell
    {
        public DocumentsCell ()
        {
            var grid = new Grid 
            {
                Padding = new Thickness (0, 0, 0, 0),
                RowDefinitions = 
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions = 
                {
                    new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star)}
                },
                BackgroundColor = Color.WhiteSmoke
            };

            var icon = new Label
            {
                FontSize = 20,
                VerticalOptions = LayoutOptions.Center,
            };
            icon.SetBinding(Label.FontFamilyProperty, "IconFontFamily");
            icon.SetBinding(Label.TextProperty, "Icon");
            icon.SetBinding(Label.TextColorProperty, "IconColor");

            var title = new Label 
            { 
                Margin = new Thickness (0, 10, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
            };
            title.SetBinding(Label.FormattedTextProperty, "FormattedTitleString");

            var subtitle = new Label 
            {
                Margin = new Thickness (0, 0, 0, 10),
                TextColor = Color.Black,
            };
            subtitle.SetBinding(Label.FormattedTextProperty, "FormattedSubtitleString");


            var secondaryIcon = new Label 
            {
                FontFamily = "FontAwesome",
                FontSize = 20,
                TextColor = Color.FromHex("#999999"),
                VerticalOptions = LayoutOptions.Center,
            };
            secondaryIcon.SetBinding(Label.TextProperty, "SecondaryIcon");


            var separator = new BoxView
            {
                BackgroundColor = Color.LightGray,
                HeightRequest = 0.5
            };

            // The blue bar fills column 0 across all three rows and is shown only while IsUnread
            // is true.
            var isUnreadBar = new BoxView{BackgroundColor=Color.FromHex("#007CC0")};
            isUnreadBar.SetBinding (VisualElement.IsVisibleProperty, "IsUnread");

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += TappedGestureRecognizer_Tapped;
            // Only the secondary icon is tappable. Tapping the rest of the row goes through the
            // ListView's own handlers.
            secondaryIcon.GestureRecognizers.Add(tapGesture);

            grid.Children.Add (isUnreadBar, 0, 0);
            Grid.SetRowSpan (isUnreadBar, 3);
            grid.Children.Add (icon, 1, 0);
            Grid.SetRowSpan (icon, 2);

            grid.Children.Add (title, 2, 0);
            grid.Children.Add (subtitle, 2, 1);

            grid.Children.Add (secondaryIcon, 3, 0);
            Grid.SetRowSpan (secondaryIcon, 2);

            grid.Children.Add (separator, 0, 2);
            Grid.SetColumnSpan (separator, 4);

            View = grid;
        }

        /// <summary>
        /// Documents open their info page and anything else is treated as a folder and opened by
        /// ItemId. This relies on the BindingContext being a DocumentItem.
        /// </summary>
        void TappedGestureRecognizer_Tapped (object sender, EventArgs e)
        {
            var item = BindingContext as DocumentItem;

            // Assumes the cell sits exactly three parents below a DocumentsPage. If the nesting
            // changes, page becomes null and the calls below throw.
            var page = Parent.Parent.Parent as DocumentsPage;
            if (item.ItemType == "Document")
            {
                page.PushDocumentInfoPage(item.Title, item.ItemDetails);
                return;
            }

            page.PushDocumentsPage (item.ItemId, item.Title);
        }
    }
}
