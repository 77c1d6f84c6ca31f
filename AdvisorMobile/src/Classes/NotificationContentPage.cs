/*
 * Base page carrying two count callbacks, which stay null until someone assigns them.
 */
using Xamarin.Forms;
using System;

namespace AdvisorMobile.Classes
{
    public class NotificationContentPage : ContentPage
    {
        public Action<int> DecrementNotificationCountBy;
        public Action<int> RefreshNotificationCount;
    }
}
