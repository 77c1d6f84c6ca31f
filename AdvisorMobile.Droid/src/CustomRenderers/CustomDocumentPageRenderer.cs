/*
 * Shows a shared progress dialog when the documents page reports that a filter was applied, and
 * hides it when the page reports completion. The base handler runs first, so normal property
 * updates still reach the native page.
 */
using Xamarin.Forms.Platform.Android;
using System.ComponentModel;

[assembly: Xamarin.Forms.ExportRenderer(typeof(AdvisorMobile.DocumentsPage), typeof(AdvisorMobile.Droid.CustomRenderers.CustomDocumentPageRenderer))]

namespace AdvisorMobile.Droid.CustomRenderers
{
    public class CustomDocumentPageRenderer : PageRenderer
    {
        /// <summary>
        /// Any property name other than the two filter signals leaves the dialog as it is.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Show and dismiss rely on the page raising FilterApplied before FilterCompleted for
            // the shared progress dialog.
            if(e.PropertyName == "FilterApplied")
            {
                GlobalVariables.progress.Show();               
            }
            else if (e.PropertyName == "FilterCompleted")
            {
                GlobalVariables.progress.Dismiss();
            }
        }
    }
}
