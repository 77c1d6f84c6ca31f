using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;
using Xamarin.Forms;


namespace AdvisorMobile.Classes
{
    /// <summary>
    /// A documents screen payload: the groups plus flags that control headers and labels. Groups
    /// starts as an empty list, so it is never null unless it is set to null.
    /// </summary>
    public class MobileDocumentSection
    {
        public MobileDocumentSection ()
        {
            Groups = new List<DocumentsData>();
        }
        public int UnreadCount { get; set;}
        public bool ShowGroupHeaders {get; set;}
        public bool HasLabelsPermission {get; set;}
        public List<DocumentsData> Groups {get; set;}
    }

    public class DocumentsDataList : ObservableCollection<DocumentItem>
    {
        public DocumentsDataList ()
        {
        }
        /// <summary>
        /// Wraps an existing item collection under a group name so a grouped ListView can show
        /// GroupName as its header.
        /// </summary>
        public DocumentsDataList (string groupName, ObservableCollection<DocumentItem> items)
            : base(items)
        {
            GroupName = groupName;
        }
        public string GroupName { get; set; }
    }

    public class DocumentsData
    {
        public string GroupName { get; set;}
        public ObservableCollection<DocumentItem> Items { get; set;}
    }

    public class DocumentInfo
    {
        public string Title { get; set;}
        public string Value { get; set;}
    }

    /// <summary>
    /// Holds the folder, search text and sort for a documents listing. Setting the sort also
    /// recomputes SortIcon, so SortIcon only ever changes as a side effect.
    /// </summary>
    public class DocumentSectionSearch : BindableObject, INotifyPropertyChanged
    {
        public static readonly BindableProperty SearchTextProperty = BindableProperty.Create ("SearchText", typeof(string), typeof(DocumentSectionSearch), null);

        public static readonly BindableProperty SortColumnDirectionProperty = BindableProperty.Create ("SortColumnDirection", typeof(string), typeof(DocumentSectionSearch), null);

        public static readonly BindableProperty SortIconProperty = BindableProperty.Create ("SortIcon", typeof(string), typeof(DocumentSectionSearch), null);

        private int? folderId;

        public DocumentSectionSearch ()
        {
        }

        /// <summary>
        /// SortColumnDirection must not be null here, because its setter calls SetSortIcon, which
        /// splits the string.
        /// </summary>
        public DocumentSectionSearch (int? folderId, string searchText, string sortColumnDirection)
            : base ()
        {
            this.folderId = folderId; 
            SearchText = searchText;
            SortColumnDirection = sortColumnDirection;
        }

        public int? FolderId { 
            get {
                return folderId;
            }
            set { 
                folderId = value;
            }
        }

        public string SearchText {
            get { 
                return (string)GetValue (SearchTextProperty);
            }
            set {
                SetValue (SearchTextProperty, value);
            }
        }

        /// <summary>
        /// Expected in the form "Column,Order", for example "FileName,Desc". Setting null throws
        /// inside SetSortIcon.
        /// </summary>
        public string SortColumnDirection {
            get { 
                return (string)GetValue (SortColumnDirectionProperty);
            }
            set {
                SetValue (SortColumnDirectionProperty, value);
                SetSortIcon ();
            }
        }

        public string SortIcon {
            get { 
                return (string)GetValue (SortIconProperty);
            }
        }

        /// <summary>
        /// Picks a glyph letter from the column and the order. "FileType" always gives "Z",
        /// whatever the order. "FileName" gives "W" for Desc and "V" otherwise. Any other column
        /// gives "Y" or "X". A missing order or anything but "Desc" counts as ascending.
        /// </summary>
        void SetSortIcon ()
        {
            string sortColumnDirection = "";
            string sortOrder = "";
            string[] sortColumnDirectionVar = SortColumnDirection.Split (',');
            sortColumnDirection = sortColumnDirectionVar [0];
            if (sortColumnDirectionVar.Length > 1) {
                sortOrder = sortColumnDirectionVar [1];
            }
            if (sortColumnDirection == "FileType") {
                SetValue (SortIconProperty, "Z");
            } else if (sortColumnDirection == "FileName") {

                if (sortOrder == "Desc") {
                    SetValue (SortIconProperty, "W");
                } else {
                    SetValue (SortIconProperty, "V");
                }
            }else{
                if (sortOrder == "Desc") {
                    SetValue (SortIconProperty, "Y");
                } else {
                    SetValue (SortIconProperty, "X");
                }
            }
        }
    }

    /// <summary>
    /// FilterTrigger carries no data of its own. Flipping it raises a property change that bindings
    /// can react to.
    /// </summary>
    public class DocumentLabelFilter : BindableObject, INotifyPropertyChanged
    {
        public static readonly BindableProperty FilterTriggerProperty = BindableProperty.Create ("FilterTrigger", typeof(bool), typeof(DocumentLabelFilter), false);

        public bool FilterTrigger {
            get { 
                return (bool)GetValue (FilterTriggerProperty);
            }
            set {
                SetValue (FilterTriggerProperty, value);
            }
        }
    }

    public class DocumentPreviewInfo
    {
        public string Title { get; set; }

        public string Uri { get; set;}
    }       
}
