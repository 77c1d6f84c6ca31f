/*
 * Draws the root page's toolbar navigation icon as a stack of font glyph layers with an optional
 * notification badge and count, and sets the status bar colour from the detail navigation page's
 * bar. Handlers on the master-detail page and its current detail page record the bar text colour
 * and notification count in fields, and OnLayout reads them later when it rebuilds the icon.
 * OnElementChanged attaches the handlers only when the page is the root of its navigation stack.
 * They move to each new Detail and are removed on element change or disposal.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AdvisorMobile;
using AdvisorMobile.Droid.CustomRenderers;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(AdvisorMobile.AppPage), typeof(AdvisorMobile.Droid.CustomRenderers.CustomMasterDetailPageRenderer))]

namespace AdvisorMobile.Droid.CustomRenderers
{
    using Color = Android.Graphics.Color;
    using Drawable = Android.Graphics.Drawables.Drawable;
    using Typeface = Android.Graphics.Typeface;
    using ImageButton = Android.Widget.ImageButton;
    using FormsAppCompat = Xamarin.Forms.Platform.Android.AppCompat;

    public class CustomMasterDetailPageRenderer : FormsAppCompat.MasterDetailPageRenderer
    {
        FontIconDrawable hamburgerMenu;
        Drawable notificationBadge;
        Drawable count;
        ImageButton menuButton;
        Page detailPage;

        /// <summary>
        /// Written by DetailPage_PropertyChanged and read only when SetMenuButton rebuilds the
        /// icon, so a new count shows on the next layout pass.
        /// </summary>
        int detailPageNotificationCount;
        Color hamburgerMenuColor;

        int toolbarHeight;
        /// <summary>
        /// Taken from the toolbar's title text view so the menu glyph is drawn at the title's size.
        /// </summary>
        float textSize;

        /// <summary>
        /// There are three slots: menu glyph, badge and count. LayerDrawable draws them in array
        /// order, so later entries sit on top.
        /// </summary>
        Drawable[] menuButtonLayers = new Drawable[3];
        

        public CustomMasterDetailPageRenderer()
        {
            hamburgerMenuColor = Color.White;
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

            if (toolbar != null)
            {
                toolbarHeight = toolbar.Height;

                var navigationPageRenderer = toolbar.Parent as Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer;

                var navigationStackCount = ((NavigationPage)navigationPageRenderer.Element).Navigation.NavigationStack.Count;
                // At the root, the navigation icon is the menu. Deeper in the stack it is the back
                // arrow, which is only tinted.
                if (navigationStackCount <= 1)
                {
                    for (int i = 0; i < toolbar.ChildCount; i++)
                    {
                        var button = toolbar.GetChildAt(i) as ImageButton;

                        if (button != null)
                        {
                            menuButton = button;
                            continue;
                        }

                        var textView = toolbar.GetChildAt(i) as TextView;

                        // The icon is rebuilt for each text view child, using the size just read.
                        if (textView != null)
                        {
                            textSize = textView.TextSize;
                            toolbar.NavigationIcon = SetMenuButton();
                        }
                    }
                }
                else
                {
                    toolbar.NavigationIcon.SetColorFilter(hamburgerMenuColor, Android.Graphics.PorterDuff.Mode.SrcAtop);
                }
            }
        }

        void PopulateFontIconDrawables()
        {
            hamburgerMenu = new FontIconDrawable(Context, "\uf0c9", Typeface.CreateFromAsset(Forms.Context.Assets, "FontAwesome.ttf"), hamburgerMenuColor, textSize, 0);

            // Without notifications, the badge and count become transparent drawables, so the
            // layer array always has three filled slots.
            if (detailPageNotificationCount > 0)
            {
                notificationBadge = new FontIconDrawable(Context, "\uf111", Typeface.CreateFromAsset(Forms.Context.Assets, "FontAwesome.ttf"), Color.Red, 44f, 20);
                count = new FontIconDrawable(Context, detailPageNotificationCount.ToString(), Typeface.CreateFromAsset(Forms.Context.Assets, "FontAwesome.ttf"), Color.White, 28f, 20);
            }
            else
            {
                notificationBadge = new Android.Graphics.Drawables.ColorDrawable(Color.Transparent);
                count = new Android.Graphics.Drawables.ColorDrawable(Color.Transparent);
            }
        }

        void PopulateMenuButtonLayers()
        {
            menuButtonLayers[0] = hamburgerMenu;
            menuButtonLayers[1] = notificationBadge;
            menuButtonLayers[2] = count;
        }

        Android.Graphics.Drawables.LayerDrawable SetMenuButton()
        {
            PopulateFontIconDrawables();
            PopulateMenuButtonLayers();

            // Each call builds new glyph drawables and a new LayerDrawable from the shared array.
            return new Android.Graphics.Drawables.LayerDrawable(menuButtonLayers);
        }

        protected override void OnElementChanged(VisualElement oldElement, VisualElement newElement)
        {
            base.OnElementChanged(oldElement, newElement);

            // The old element's detail page no longer reports to this renderer.
            if (oldElement != null && detailPage != null)
            {
                oldElement.PropertyChanged -= MasterDetailPage_PropertyChanged;
                detailPage.PropertyChanged -= DetailPage_PropertyChanged;
                detailPage = null;
            }

            // The handler is attached only when the page is shown as the root, and moves to each
            // new detail page.
            if (newElement.Navigation.NavigationStack.Count <= 1)
            {
                // This branch requires the element to be a MasterDetailPage with a non-null
                // Detail.
                MasterDetailPage masterDetailPage = newElement as MasterDetailPage;

                detailPage = masterDetailPage.Detail;

                detailPage.PropertyChanged += DetailPage_PropertyChanged;
                masterDetailPage.PropertyChanged += MasterDetailPage_PropertyChanged;
            }    
        }

        void MasterDetailPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When Detail is replaced, the handler leaves the old detail page and joins the new
            // one, so only the current one is watched.
            if (e.PropertyName == "Detail")
            {
                detailPage.PropertyChanged -= DetailPage_PropertyChanged;
                detailPage = ((MasterDetailPage)sender).Detail;
                detailPage.PropertyChanged += DetailPage_PropertyChanged;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // detailPage is non-null exactly while both handlers are attached, so it doubles as
            // the subscription flag.
            if (disposing && detailPage != null)
            {
                Element.PropertyChanged -= MasterDetailPage_PropertyChanged;
                detailPage.PropertyChanged -= DetailPage_PropertyChanged;
                detailPage = null;
            }
            base.Dispose(disposing);
        }

        void DetailPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CustomNavigationPage details are read. Any change on one refreshes the menu
            // colour from its bar text colour before the property name is checked.
            var navigationPage = sender as CustomNavigationPage;

            if (navigationPage != null)
            {
                hamburgerMenuColor = navigationPage.BarTextColor.ToAndroid();

                if (e.PropertyName == "NotificationCount")
                {
                    detailPageNotificationCount = navigationPage.NotificationCount;
                }
                else if (e.PropertyName == "BarBackgroundColor")
                {
                    SetStatusBarColor(navigationPage.BarBackgroundColor.ToAndroid());
                }
            }
        }

        void SetStatusBarColor(Color backgroundColor)
        {
            MainActivity activity = (MainActivity)Forms.Context;
            int visibilityFlags = (int)activity.Window.DecorView.SystemUiVisibility;

            // Darkness is one minus the weighted luminance, on a 0 to 1 scale. White gives 0,
            // which sets the light status bar flag for dark icons. Green at 128 with red and blue
            // at 0 gives 1 − 0.587·128/255 ≈ 0.71, which clears it.
            double darkness = 1 - (0.299 * backgroundColor.R + 0.587 * backgroundColor.G + 0.114 * backgroundColor.B) / 255;
            if (darkness < 0.5)
            {
                visibilityFlags = visibilityFlags | (int)Android.Views.SystemUiFlags.LightStatusBar;
            }
            else
            {
                visibilityFlags = visibilityFlags & ~(int)Android.Views.SystemUiFlags.LightStatusBar;
            }

            // The colour and the flags are written together so icon contrast matches the new
            // background.
            activity.Window.SetStatusBarColor(backgroundColor);
            activity.Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)visibilityFlags;
        }
    }
}
