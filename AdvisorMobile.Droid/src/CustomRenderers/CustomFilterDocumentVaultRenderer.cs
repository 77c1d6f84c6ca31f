/*
 * Keeps the filter page's toolbar buttons in step with the document label filter. On every
 * property change of the page, it finds the apply and back text views in the hosting activity and
 * sets their state from App.FilterSettings as it stands at that moment.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(AdvisorMobile.FilterDocumentVault), typeof(AdvisorMobile.Droid.CustomRenderers.CustomFilterDocumentVaultRenderer))]

namespace AdvisorMobile.Droid.CustomRenderers
{
    public class CustomFilterDocumentVaultRenderer : PageRenderer
    {
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            TextView applyButton = ((Android.App.Activity)this.Context).FindViewById(Resource.Id.tv_apply_btn) as TextView;
            TextView backButton = ((Android.App.Activity)this.Context).FindViewById(Resource.Id.tv_back_btn) as TextView;

            // Only applyButton is null-checked; backButton is used as if it exists whenever
            // applyButton does.
            if (applyButton != null)
            {
                // With at least one label chosen, apply is enabled, takes the back button's
                // colours, and back becomes a clear action. With no settings or no labels, apply
                // is disabled.
                if (App.FilterSettings != null && App.FilterSettings.DocumentLabel.Count > 0)
                {
                    applyButton.Enabled = true;
                    applyButton.SetTextColor(backButton.TextColors);
                    backButton.Text = "Clear";
                }
                else
                {
                    applyButton.Enabled = false;
                    backButton.Text = "Back";
                }
            }
        }
    }
}
