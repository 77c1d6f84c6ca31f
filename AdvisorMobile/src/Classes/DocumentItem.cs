using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace AdvisorMobile.Classes
{
    /// <summary>
    /// A document, a folder or the all-documents entry, as the portal sends it. IsUnread is
    /// announced when it changes, so the unread bar follows it.
    /// </summary>
    public class DocumentItem : INotifyPropertyChanged
    {
        bool isUnread;

        public event PropertyChangedEventHandler PropertyChanged;

        public int? ItemId { get; set; }
        public string ItemType { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Icon { get; set; }
        public string IconFontFamily { get; set; }
        public string IconColor { get; set; }
        public List<DocumentInfo> ItemDetails { get; set; }

        public bool IsUnread
        {
            get { return isUnread; }
            set
            {
                isUnread = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged (this, new PropertyChangedEventArgs ("IsUnread"));
                }
            }
        }

        /// <summary>
        /// Documents show the info glyph, which opens their details; folders show an arrow.
        /// </summary>
        public string SecondaryIcon
        {
            get { return ItemType == "Document" ? "\uF05A" : "\uF105"; }
        }

        public FormattedString FormattedTitleString
        {
            get
            {
                var formatted = new FormattedString ();
                formatted.Spans.Add (new Span { Text = Title, FontAttributes = FontAttributes.Bold });
                return formatted;
            }
        }

        public FormattedString FormattedSubtitleString
        {
            get
            {
                var formatted = new FormattedString ();
                formatted.Spans.Add (new Span { Text = Subtitle, FontSize = 12, ForegroundColor = Color.Gray });
                return formatted;
            }
        }
    }
}
