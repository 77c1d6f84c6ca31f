/*
 * Renders every ViewCell with the base renderer. When the cell's parent is an Android ListView, it
 * makes that list's selector and cache colour hint transparent so tapped rows show no highlight.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ViewCell), typeof(AdvisorMobile.Droid.CustomRenderers.CustomViewCellRenderer))]

namespace AdvisorMobile.Droid.CustomRenderers
{
    public class CustomViewCellRenderer : ViewCellRenderer
    {
        protected override AView GetCellCore(Xamarin.Forms.Cell item, AView convertView, ViewGroup parent, Context context)
        {
            var cell = base.GetCellCore(item, convertView, parent, context);

            // This runs for each cell fetched, so the same list is set again for every row. Other
            // parents are left alone.
            if (parent is ListView listView)
            {
                listView.SetSelector(global::Android.Resource.Color.Transparent);
                listView.CacheColorHint = Color.Transparent;         
            }

            return cell;
        }
    }
}
