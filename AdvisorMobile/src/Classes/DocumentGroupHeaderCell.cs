/*
 * Draws a 30-unit list header row whose left-indented label shows the GroupName of the cell's
 * binding context, on the same WhiteSmoke background the lists use.
 */
using Newtonsoft.Json;
using Microsoft.Azure.Mobile.Analytics;
using Xamarin.Forms;

namespace AdvisorMobile.Classes
{
    public class DocumentGroupHeaderCell : ViewCell
    {
        public DocumentGroupHeaderCell ()
        {
            var grid = new Grid 
            {
                Padding = new Thickness (0, 0, 0, 0),
                BackgroundColor = Color.WhiteSmoke,
                RowDefinitions = 
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
            };

            var label = new Label
            {
                TextColor = Color.FromHex ("51708A"),
                BackgroundColor = Color.WhiteSmoke,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness (10, 0, 0, 0)
            };
            // The path is resolved against each header's binding context, so the group objects
            // must expose GroupName.
            label.SetBinding (Label.TextProperty, "GroupName");

            grid.Children.Add (label);

            Height = 30;
            View = grid;
        }
    }
}
