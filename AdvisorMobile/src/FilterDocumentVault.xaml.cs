/*
 * Lets the user pick document labels to filter by and choose ANY or ALL matching, storing the
 * choice in the shared App.FilterSettings. The constructor wraps each label with a checked flag,
 * pre-checking labels already saved in the settings, and shows them in a list whose header shows
 * the count and the ANY/ALL buttons. Each tap toggles one wrapper and calls GetSelection, which
 * writes the checked labels back into App.FilterSettings at once, before Apply is pressed. Back
 * clears the selection and Apply keeps it. Both pop the modal and, when the filter differs from
 * the one present on opening, flip FilterTrigger on each DocumentsPage in the detail navigation
 * stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;

namespace AdvisorMobile
{
    /// <summary>
    /// Constructor matching compares labels by LabelId, while Apply's Except compares them as
    /// object references.
    /// </summary>
    public class DocumentLabel
    {
        public int LabelId { get; set; }
        public string LabelName { get; set; }
    }
    /// <summary>
    /// Shared filter state kept in App.FilterSettings; DocumentLabel stays null until this page's
    /// constructor first runs GetSelection.
    /// </summary>
    public class DocumentFilterSettings
    {
        public List<DocumentLabel> DocumentLabel { get; set; }
        public bool AllButtonClicked { get; set; }
    }
    public class DocumentLabelList
    {
        /// <summary>
        /// Maps the JSON key "Get" onto LabelList during Newtonsoft deserialization.
        /// </summary>
        [JsonProperty("Get")]
        public List<DocumentLabel> LabelList { get; set; }

    }
    public partial class FilterDocumentVault : ContentPage
    {
        /// <summary>
        /// The list header is bound to this page, so the header's "SelectionCount" binding resolves
        /// to this property.
        /// </summary>
        public static readonly BindableProperty SelectionCountProperty =
            BindableProperty.Create(
                    propertyName: "SelectionCount",
                    returnType: typeof(Int32),
                    declaringType: typeof(ContentPage),
                    defaultValue: default(int)
                );

        public int SelectionCount
        {
            get { return (int)GetValue(SelectionCountProperty); }
            set { SetValue(SelectionCountProperty, value); }
        }
        /// <summary>
        /// Match mode saved when the page opened, compared against the current mode in Apply.
        /// </summary>
        bool initialAllButtonSelected;
        /// <summary>
        /// Builds a new list from the checked wrappers in display order (sorted by name) and
        /// assigns it to the settings. Because the list is replaced rather than mutated,
        /// initialFilterSettings keeps the old contents.
        /// </summary>
        public void GetSelection()
        {
            App.FilterSettings.DocumentLabel = DocumentCollection.Where(item => item.IsSelected == true).Select(wrappedItem => wrappedItem.Item).ToList();
            SelectionCount = App.FilterSettings.DocumentLabel.Count;
        }

        /// <summary>
        /// Pairs a label with its checked state; the event fires only on a real change, which
        /// refreshes the bound check icon.
        /// </summary>
        public class WrappedSelection : INotifyPropertyChanged
        {
            public DocumentLabel Item { get; set; }
            bool isSelected;
            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    if (isSelected != value)
                    {
                        isSelected = value;
                        PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                    }
                }
            }

            /// <summary>
            /// Starts with an empty handler so the setter can raise the event with no subscribers.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = (e, l) => { };
        }

        /// <summary>
        /// Row cell showing the label name on the left and a check glyph on the right, visible only
        /// while the wrapper is selected.
        /// </summary>
        public class WrappedItemSelectionTemplate : ViewCell
        {
            public WrappedItemSelectionTemplate()
            {
                Label label = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // Path is relative to the row's WrappedSelection, reaching into its DocumentLabel.
                label.SetBinding(Label.TextProperty, "Item.LabelName");

                Label checkIcon = new Label()
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Text = "\uF00C", //&#xf00c;
                    TextColor = Color.FromRgb(46, 162, 215),
                    FontFamily = "FontAwesome",
                    FontSize = 20
                };
                checkIcon.SetBinding(Label.IsVisibleProperty, "IsSelected");

                StackLayout wrapperStack = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { label, checkIcon },
                    Margin = new Thickness()
                    {
                        Left = 15,
                        Right = 15
                    }
                };

                View = wrapperStack;
            }
        }

        /// <summary>
        /// Header view whose binding context is the page. It reads App.FilterSettings during
        /// construction, so the page constructor must have created the settings first.
        /// </summary>
        public class SecondaryToolBar : StackLayout
        {
            public SecondaryToolBar()
            {
                Label selectionCount = new Label()
                {
                    TextColor = Color.FromRgb(78, 109, 137),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                // Formats the count, e.g. a SelectionCount of 3 displays "3 Selected".
                selectionCount.SetBinding(Label.TextProperty, new Binding("SelectionCount", BindingMode.Default, null, null, "{0} Selected"));

                Label labelMatch = new Label()
                {
                    Text = "Match : ",
                    TextColor = Color.FromRgb(78, 109, 137),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                Button anyButton = new Button
                {
                    Text = "ANY",
                    BorderWidth = 1,
                    BorderColor = Color.FromRgb(46, 162, 215),
                    Margin = new Thickness()
                    {
                        Bottom = 5,
                        Right = 2,
                        Top = 5
                    },
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                Button allButton = new Button
                {
                    Text = "ALL",
                    BorderWidth = 1,
                    BorderColor = Color.FromRgb(46, 162, 215),
                    Margin = new Thickness()
                    {
                        Bottom = 5,
                        Top = 5
                    },
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                // Tablets get fixed 150-unit buttons; other devices let both buttons stretch to
                // share the row.
                if(Device.Idiom == TargetIdiom.Tablet)
                {
                    anyButton.WidthRequest = 150;
                    allButton.WidthRequest = 150;
                }
                else
                {
                    anyButton.HorizontalOptions = LayoutOptions.FillAndExpand;
                    allButton.HorizontalOptions = LayoutOptions.FillAndExpand;
                }

                // Highlights whichever mode is stored: ALL when AllButtonClicked is true,
                // otherwise ANY.
                if (!App.FilterSettings.AllButtonClicked)
                {
                    ButtonStyle(ref anyButton, ref allButton);
                }
                else
                {
                    ButtonStyle(ref allButton, ref anyButton);
                }

                // Each mode click writes to the shared settings immediately and restyles, with the
                // clicked button filled and the other outlined.
                anyButton.Clicked += (sender, e) =>
                {
                    App.FilterSettings.AllButtonClicked = false;

                    ButtonStyle(ref anyButton, ref allButton);
                };

                allButton.Clicked +=  (sender, e) =>
                {
                    App.FilterSettings.AllButtonClicked = true;

                    ButtonStyle(ref allButton, ref anyButton);
                };
                

                this.Orientation = StackOrientation.Vertical;
                this.HorizontalOptions = LayoutOptions.FillAndExpand;

                StackLayout wrapperStack = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { selectionCount, labelMatch, anyButton, allButton },
                    Margin = new Thickness()
                    {
                        Left = 15,
                        Right = 15,
                    }
                };

                this.Children.Add(wrapperStack);
                this.Children.Add(new BoxView()
                {
                    Color = Color.DimGray,
                    WidthRequest = 100,
                    HeightRequest = 0.5
                });
            }
            
            /// <summary>
            /// Fills the first button blue with white text and makes the second white with blue
            /// text; both stay bold.
            /// </summary>
            private void ButtonStyle(ref Button selectedButton, ref Button unSelectedButton)
            {
                selectedButton.BackgroundColor = Color.FromRgb(46, 162, 215);
                unSelectedButton.BackgroundColor = Color.White;

                selectedButton.TextColor = Color.White;
                unSelectedButton.TextColor = Color.FromRgb(46, 162, 215);

                selectedButton.FontAttributes = FontAttributes.Bold;
                unSelectedButton.FontAttributes = FontAttributes.Bold;

            }
        }

        /// <summary>
        /// Replaced in the constructor by the sorted collection; GetSelection reads whatever
        /// instance is current.
        /// </summary>
        public ObservableCollection<WrappedSelection> DocumentCollection = new ObservableCollection<WrappedSelection>();
        /// <summary>
        /// Reference to the selection list present on opening, used by Back and Apply to detect
        /// changes.
        /// </summary>
        List<DocumentLabel> initialFilterSettings = new List<DocumentLabel>();
        public FilterDocumentVault(List<DocumentLabel> items)
        {
            // On the first open there are no settings yet, so a fresh object is created with a
            // null label list.
            if (App.FilterSettings == null)
            {
                App.FilterSettings = new DocumentFilterSettings();
            }
            
            // Starts with every label unchecked; the query is lazy and only runs when consumed
            // below.
            IEnumerable<WrappedSelection> allDocumentCollection = items.Select(item => new WrappedSelection { Item = item, IsSelected = false });

            // If a previous selection exists, checked wrappers are rebuilt from it.
            if (App.FilterSettings.DocumentLabel != null )
            {
                //save the initial Choice of filter
                initialAllButtonSelected = App.FilterSettings.AllButtonClicked;
                initialFilterSettings = App.FilterSettings.DocumentLabel;

                //Select only selected filter
                List<WrappedSelection> notSelectedCompleteList = allDocumentCollection.Where(x => App.FilterSettings.DocumentLabel.All(y => y.LabelId != x.Item.LabelId)).ToList();
                List<WrappedSelection> selectedDocumentCollection = App.FilterSettings.DocumentLabel.Select(item => new WrappedSelection { Item = item, IsSelected = true }).ToList();

                // Every wrapper is a new object and is compared by reference, so Union here simply
                // concatenates the two lists.
                allDocumentCollection = notSelectedCompleteList.Union(selectedDocumentCollection);
            }
            
            // Rows are ordered alphabetically by LabelName.
            DocumentCollection = new ObservableCollection<WrappedSelection>(allDocumentCollection.OrderBy(y => y.Item.LabelName));
            
            ListView listview = new ListView
            {
                BindingContext = DocumentCollection,
                ItemTemplate = new DataTemplate(typeof(WrappedItemSelectionTemplate)),
                HeaderTemplate = new DataTemplate(typeof(SecondaryToolBar))
            };
            // Binds ItemsSource to the binding context itself, the collection.
            listview.SetBinding(ListView.ItemsSourceProperty, new Binding("."));
            // Makes the page the header's data, so SecondaryToolBar's bindings target this page.
            listview.SetBinding(ListView.HeaderProperty, new Binding { Source = this });

            // Ensures DocumentLabel is non-null and the count is shown before any tap; Apply
            // relies on the non-null list.
            GetSelection();
            listview.ItemSelected += (sender, e) =>
            {
                // Clearing SelectedItem below raises this event again with null, which is ignored
                // here.
                if (e.SelectedItem == null) return;
                WrappedSelection selectedItem = (WrappedSelection)e.SelectedItem;
                // A tap toggles the row's checked state and then refreshes the shared selection.
                selectedItem.IsSelected = !selectedItem.IsSelected;

                GetSelection();
                ((ListView)sender).SelectedItem = null;    
            };
            
            this.Content = listview;
           
            // Back discards the selection through SelectNone.
            this.ToolbarItems.Add(new ToolbarItem("Back", null, SelectNone, ToolbarItemOrder.Primary, 0)); 
            this.ToolbarItems.Add(new ToolbarItem("Apply", null, () => {
                // Apply does nothing while no label is checked.
                if (App.FilterSettings.DocumentLabel.Count > 0)
                {
                    Apply();
                }
            }, ToolbarItemOrder.Primary, 1));
        }

        /// <summary>
        /// Checks every row, then closes the modal if one is open.
        /// </summary>
        async void SelectAll()
        {
            foreach (WrappedSelection item in DocumentCollection)
            {
                item.IsSelected = true;
            }
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync(false);
            }

        }

        /// <summary>
        /// Empties the selection and resets to ANY matching before closing.
        /// </summary>
        async void SelectNone()
        {
            App.FilterSettings.DocumentLabel = new List<DocumentLabel>();
            App.FilterSettings.AllButtonClicked = false;

            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync(false);
            }
            // Casts MainPage to MasterDetailPage, so the detail stack is reachable only with that
            // page layout.
            foreach (var page in ((MasterDetailPage)Application.Current.MainPage).Detail.Navigation.NavigationStack)
            {
                if (page is DocumentsPage)
                {
                    // Clearing counts as a change only when labels were selected on opening.
                    if (this.initialFilterSettings.Count > 0)
                    {
                        ((DocumentsPage)page).labelFilter.FilterTrigger = !((DocumentsPage)page).labelFilter.FilterTrigger;
                    }
                }
            }
        }

        /// <summary>
        /// Closes the modal and signals any DocumentsPage when the filter changed.
        /// </summary>
        async void Apply()
        {
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync(false);
            }
            foreach (var page in ((MasterDetailPage)Application.Current.MainPage).Detail.Navigation.NavigationStack)
            {
                if (page is DocumentsPage)
                {
                    // A change is any difference in count or mode, or in either direction of
                    // Except. Unchanged labels match because the same DocumentLabel objects flow
                    // from the saved list through the wrappers back into the settings. E.g.
                    // initial {A,B} and now {A,C} have equal counts, but Except yields B, so the
                    // trigger flips.
                    if(this.initialFilterSettings.Count() != App.FilterSettings.DocumentLabel.Count() ||
                        this.initialAllButtonSelected != App.FilterSettings.AllButtonClicked ||
                        this.initialFilterSettings.Except(App.FilterSettings.DocumentLabel).Count() > 0 ||
                        App.FilterSettings.DocumentLabel.Except(this.initialFilterSettings).Count() > 0
                        )
                    {
                        ((DocumentsPage)page).labelFilter.FilterTrigger = !((DocumentsPage)page).labelFilter.FilterTrigger;
                    }
                }
            }



        }
    }
}
