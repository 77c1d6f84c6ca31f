using Xamarin.Forms;

namespace AdvisorMobile
{
    /// <summary>
    /// A menu row: the icon in the item's font, the title, the count badge and the expand arrow,
    /// in the item's current colours.
    /// </summary>
    public class BadgeMenuCell : ViewCell
    {
        public BadgeMenuCell()
        {
            var icon = new Label { FontSize = 20, VerticalOptions = LayoutOptions.Center, WidthRequest = 30 };
            icon.SetBinding(Label.FontFamilyProperty, "FontFamily");
            icon.SetBinding(Label.TextProperty, "Icon");
            icon.SetBinding(Label.TextColorProperty, "CurrentTextColor");

            var title = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand };
            title.SetBinding(Label.TextProperty, "Title");
            title.SetBinding(Label.TextColorProperty, "CurrentTextColor");

            var badge = new Label { TextColor = Color.White, FontSize = 12, VerticalOptions = LayoutOptions.Center };
            badge.SetBinding(Label.TextProperty, "Count");
            badge.SetBinding(VisualElement.IsVisibleProperty, "HasCount");
            badge.SetBinding(VisualElement.BackgroundColorProperty, "BadgeColor");

            var arrow = new Label { FontFamily = "FontAwesome", VerticalOptions = LayoutOptions.Center };
            arrow.SetBinding(Label.TextProperty, "ArrowIcon");
            arrow.SetBinding(VisualElement.IsVisibleProperty, "ArrowIconVisible");
            arrow.SetBinding(Label.TextColorProperty, "CurrentTextColor");

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(12, 10),
                Children = { icon, title, badge, arrow }
            };
            layout.SetBinding(VisualElement.BackgroundColorProperty, "CurrentBackgroundColor");

            View = layout;
        }
    }

    /// <summary>
    /// Picks the menu row for platforms other than Android; every item uses the badge row.
    /// </summary>
    public class MenuCellTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate badgeMenuCell = new DataTemplate(typeof(BadgeMenuCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return badgeMenuCell;
        }
    }
}
