using System;
using Xamarin.Forms;

namespace AdvisorMobile
{
    /// <summary>
    /// The detail's navigation page. NotificationCount is the total shown on the menu button.
    /// </summary>
    public class CustomNavigationPage : NavigationPage
    {
        public static readonly BindableProperty NotificationCountProperty = BindableProperty.Create("NotificationCount", typeof(int), typeof(CustomNavigationPage), 0);

        public event Action OpenNavMenu;

        public CustomNavigationPage(Page root) : base(root)
        {
        }

        public int NotificationCount
        {
            get { return (int)GetValue(NotificationCountProperty); }
            set { SetValue(NotificationCountProperty, value); }
        }

        /// <summary>
        /// The height in dp below the status bar and the toolbar, measured by the platform.
        /// </summary>
        public int UsableScreenHeight
        {
            get { return App.ScreenHeight; }
        }
    }
}
