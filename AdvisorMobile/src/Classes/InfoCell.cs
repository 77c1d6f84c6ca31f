/*
 * Row template used by both info pages. Each instance stacks a title bound to Title, a value bound
 * to Value and a thin gray rule in three auto-sized rows of one full-width column.
 */
using Xamarin.Forms;
using Newtonsoft.Json;

namespace AdvisorMobile.Classes
{
    public class InfoCell : ViewCell
    {
        public InfoCell ()
        {
            var grid = new Grid 
            {
                RowDefinitions = 
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto}
                },
                ColumnDefinitions = 
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                },
            };

            var title = new Label 
            {
                Margin = new Thickness (10, 10, 0, 10),
                TextColor = Color.FromHex ("#51708A")
            };
            title.SetBinding (Label.TextProperty, "Title");


            // The bottom margin of 10 keeps the value text away from the rule in row 2.
            var value = new HtmlLabel 
            {
                Margin = new Thickness (10, 0, 10, 10)
            };
            value.SetBinding (Label.TextProperty, "Value");

            // The lists set SeparatorVisibility to None, so this half-unit box is the only line
            // drawn between rows.
            var separator = new BoxView
            {
                BackgroundColor = Color.LightGray,
                HeightRequest = 0.5
            };

            grid.Children.Add (title, 0, 0);
            grid.Children.Add (value, 0, 1);
            grid.Children.Add (separator, 0, 2);

            View = grid;            
        }
    }
}
