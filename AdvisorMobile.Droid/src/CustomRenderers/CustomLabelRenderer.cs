/*
 * Gives every Label a typeface loaded from an app asset named after its FontFamily, applied once
 * when the element is attached.
 */
using AdvisorMobile;
using AdvisorMobile.Droid.CustomRenderers;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Label), typeof(AdvisorMobile.Droid.CustomRenderers.CustomLabelRenderer))]

namespace AdvisorMobile.Droid.CustomRenderers
{
    public class CustomLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);

            if (Element.FontFamily != null)
            {
                // For example, a FontFamily of "Roboto" loads the asset "Roboto.ttf".
                Control.Typeface = Typeface.CreateFromAsset(Forms.Context.Assets, Element.FontFamily + ".ttf");
            }
        }
    }
}
