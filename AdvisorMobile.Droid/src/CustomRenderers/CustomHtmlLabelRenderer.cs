/*
 * Shows Html labels as parsed HTML in a spannable buffer. This runs after the base renderer both
 * when the element is attached and on every property change, so the base's plain text is always
 * replaced.
 */
using Android.Text;
using Android.Widget;
using AdvisorMobile.Droid.CustomRenderers;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(AdvisorMobile.Classes.HtmlLabel), typeof(AdvisorMobile.Droid.CustomRenderers.CustomHtmlLabelRenderer))]

namespace AdvisorMobile.Droid.CustomRenderers
{
    public class CustomHtmlLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            SetControlTextHtml();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            SetControlTextHtml();
        }

        void SetControlTextHtml()
        {
            // A null text leaves whatever the base renderer put in the control.
            if (Element.Text != null)
            {
                Control.SetText(Android.Text.Html.FromHtml(Element.Text), TextView.BufferType.Spannable);
            }
        }
    }
}
