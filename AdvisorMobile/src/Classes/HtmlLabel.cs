using Xamarin.Forms;

namespace AdvisorMobile.Classes
{
    /// <summary>
    /// A label whose Text is HTML; each platform renders the markup.
    /// </summary>
    public class HtmlLabel : Label
    {
    }
}
