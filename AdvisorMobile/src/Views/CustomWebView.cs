/*
 * A view carrying a bindable Uri string plus three optional callbacks for login success, session
 * expiry and back presses. Each Register method replaces the one stored callback of its kind.
 * LoginSucceeded, SessionExpired and BackPressed invoke that callback when it is set and otherwise
 * do nothing. Cleanup clears all three, so later calls become no-ops.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace AdvisorMobile.Views
{
    public class CustomWebView : View
    {
        /// <summary>
        /// The Uri is a bindable property so that bindings and property-change notifications can
        /// observe it. It defaults to null until the constructor sets it.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create ("Uri", typeof(string), typeof(CustomWebView), null);

        public string Uri {
            get { return (string)GetValue (UriProperty); }
            set { SetValue (UriProperty, value); }
        }

        private Action sessionExpiredAction;
        private Action<string> action;
        private Action backAction;

        public CustomWebView (string pageUri)
        {
            Uri = pageUri;
        }

        public void RegisterAction (Action<string> callback)
        {
            action = callback;
        }

        public void RegisterSessionExpiredAction (Action callback)
        {
            sessionExpiredAction = callback;
        }

        public void RegisterBackAction (Action callback)
        {
            backAction = callback;
        }

        public void Cleanup ()
        {
            action = null;
            backAction = null;
            sessionExpiredAction = null;
        }

        /// <summary>
        /// The url is handed unchanged to the registered callback.
        /// </summary>
        public void LoginSucceeded (string url)
        {
            if (action == null)
            {
                return;
            }

            action (url);
        }

        public void SessionExpired ()
        {
            if (sessionExpiredAction == null)
            {
                return;
            }

            sessionExpiredAction ();
        }

        public void BackPressed ()
        {
            if (backAction == null)
            {
                return;
            }

            backAction ();
        }
    }
}
