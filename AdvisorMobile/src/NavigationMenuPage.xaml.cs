/*
 * Builds the side menu: a header bound to the user entry from AppPage.mobileData, and a ListView
 * over that object's menu items. Tapping a parent toggles its children in place, removing those
 * already listed and inserting missing ones just below it. It then moves the highlight from the
 * previously tapped row to the tapped one. previousMenuItemTappedIndex is the only state carried
 * between taps, so each insert or removal above it must shift it.
 */
using Xamarin.Forms;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms.Xaml;

namespace AdvisorMobile
{
    public partial class NavigationMenuPage : ContentPage
    {
        public ListView listView;
        private ObservableCollection<MenuItem> menuItems;
        private MobileData mobileData;
        private UsernameMenuItem usernameMenuItem;
        /// <summary>
        /// Index of the highlighted row. It starts at 0, so the first tap resets the colors of the
        /// first row.
        /// </summary>
        private int previousMenuItemTappedIndex;

        public NavigationMenuPage()
        {
            InitializeComponent();

            var layout = new StackLayout();
            listView = new ListView();

            listView.SeparatorVisibility = SeparatorVisibility.None;
            listView.BackgroundColor = Color.Transparent;
            listView.HasUnevenRows = true;

            mobileData = AppPage.mobileData;
            usernameMenuItem = mobileData.UsernameMenuItem;

            layout.Spacing = 0d;
            layout.Children.Add(CreateUserLayout());
            layout.Children.Add(listView);

            // Android renders every row with BadgeMenuCell; other platforms pick a template per
            // item through MenuCellTemplateSelector.
            if(Device.RuntimePlatform == "Android")
            {
                listView.ItemTemplate = new DataTemplate(typeof(BadgeMenuCell));
            }
            else
            {
                listView.ItemTemplate = new MenuCellTemplateSelector();
            }

            // The ListView observes this collection, so the inserts and removals in
            // ListView_ItemTapped update the visible rows.
            menuItems = mobileData.MenuItems;
            listView.ItemsSource = menuItems;
            listView.ItemTapped += ListView_ItemTapped;
            Content = layout;
        }

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var menuItemTapped = e.Item as MenuItem;
            if (menuItemTapped.ChildMenuItems != null && menuItemTapped.ChildMenuItems.Count > 0)
            {
                menuItemTapped.IsExpanded = !menuItemTapped.IsExpanded;
                // Rows are located by Title, so with duplicate titles the first match wins. Adding
                // one gives the slot just below the parent, where children are inserted.
                var menuItemTappedIndex = menuItems.IndexOf(menuItems.Where(item => item.Title == menuItemTapped.Title).FirstOrDefault()) + 1;

                foreach (var menuItem in menuItemTapped.ChildMenuItems)
                {
                    // Each child is handled on its own: a child already in the list is removed and
                    // an absent one is inserted, so the pass collapses or expands the group.
                    var indexOfMenuItem = menuItems.IndexOf(menuItems.Where(item => item.Title == menuItem.Title).FirstOrDefault());
                    if (indexOfMenuItem != -1)
                    {
                        menuItems.RemoveAt(indexOfMenuItem);
                        // Removing an item above the highlighted one moves it up. For example,
                        // highlighted at 5 and removing index 3 gives 4. Removing the highlighted
                        // item itself moves the index to the item before it, so it never points
                        // past the end of the list.
                        if(previousMenuItemTappedIndex >= indexOfMenuItem)
                        {
                            previousMenuItemTappedIndex--;
                        }
                    }
                    else
                    {
                        menuItem.CurrentBackgroundColor = menuItem.BackgroundColor;
                        menuItem.CurrentTextColor = menuItem.TextColor;
                        menuItems.Insert(menuItemTappedIndex, menuItem);
                        // An insert at or above the highlighted row pushes it down; for example,
                        // highlighted at 4 and inserting at 2 gives 5.
                        if(previousMenuItemTappedIndex >= menuItemTappedIndex)
                        {
                            previousMenuItemTappedIndex++;
                        }
                    }
                }
            }

            // Restores the old highlighted row to its normal colors before coloring the tapped
            // one. If they are the same row, the selected colors win because they are set last.
            menuItems[previousMenuItemTappedIndex].CurrentBackgroundColor = menuItems[previousMenuItemTappedIndex].BackgroundColor;
            menuItems[previousMenuItemTappedIndex].CurrentTextColor = menuItems[previousMenuItemTappedIndex].TextColor;
            menuItemTapped.CurrentBackgroundColor = menuItemTapped.SelectedBackgroundColor;
            menuItemTapped.CurrentTextColor = menuItemTapped.SelectedTextColor;
            previousMenuItemTappedIndex = menuItems.IndexOf(menuItems.Where(item => item.Title == menuItemTapped.Title).FirstOrDefault());

            // Tapping the announcements entry clears its badge count.
            if(menuItemTapped.HasCount && menuItemTapped.MobilePageTypeId == MobilePageType.Announcements)
            {
                menuItemTapped.Count = 0;
            }
        }

        /// <summary>
        /// Header text and colors bind to usernameMenuItem, so updating that item restyles the
        /// header; a thin white BoxView separates it from the rows.
        /// </summary>
        private StackLayout CreateUserLayout()
        {
            var layout = new StackLayout();
            layout.Padding = new Thickness
            {
                Left = 12,
                Right = 10,
                Bottom = 10,
            };
            
            layout.Spacing = 0d;

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            titleLabel.SetBinding(Label.TextColorProperty, "CurrentTextColor");
            titleLabel.BindingContext = usernameMenuItem;

            var dateLabel = new Label
            {
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            dateLabel.SetBinding(Label.TextProperty, "EnterpriseAsOfDate");
            dateLabel.SetBinding(Label.TextColorProperty, "CurrentTextColor");
            dateLabel.BindingContext = usernameMenuItem;

            var separator = new BoxView
            {
                Color = Color.White,
                HeightRequest = 0.5
            };

            layout.Children.Add(titleLabel);
            layout.Children.Add(dateLabel);

            var mainLayout = new StackLayout();
            mainLayout.SetBinding(VisualElement.BackgroundColorProperty, "CurrentBackgroundColor");
            mainLayout.BindingContext = usernameMenuItem;

            mainLayout.Children.Add(layout);
            mainLayout.Children.Add(separator);

            return mainLayout;
        }
    }
}
