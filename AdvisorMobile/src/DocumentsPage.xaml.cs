/*
 * Shows a folder's documents as a searchable, sortable list. Each change to the search text, the
 * sort or the label filter calls GetDocuments. GetDocuments builds a query from the page's search
 * request and App.FilterSettings, fetches the section with the app's cookies and token, and
 * replaces whatever sits below the search bar. Tapping a folder pushes a new page whose request
 * this page's request is bound to, and tapping a file opens a preview and lowers the unread count.
 * The filter toolbar button is rebuilt after each load and fetches the labels the modal filter
 * screen lists.
 */
using AdvisorMobile.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;

namespace AdvisorMobile
{
	/// <summary>
	/// The page's content is a StackLayout holding the search bar at index 0 and, at index 1,
	/// either the list view or the no-content label.
	/// </summary>
	public class DocumentsPage : NotificationContentPage
	{
		public ListView listView;
		private DocumentSectionSearch searchRequest;
		private StackLayout stackLayout;
		public DocumentLabelFilter labelFilter;
		public bool setFilter;
		private FilterDocumentVault filterDocuments;

		/// <summary>
		/// AddToolBarItem sets this and ClearToolBarItems resets it; OnAppearing reads it on iOS.
		/// </summary>
		public static readonly BindableProperty ToolBarItemAddedProperty = BindableProperty.Create("ToolBarItemAdded", typeof(bool), typeof(ContentPage), false);
		public bool ToolBarItemAdded
		{
			get { return (bool)GetValue(ToolBarItemAddedProperty); }
			set { SetValue(ToolBarItemAddedProperty, value); }
		}

		/// <summary>
		/// This flips on every label filter change rather than holding whether a filter is set, so
		/// bound observers react to the change itself.
		/// </summary>
		public static readonly BindableProperty FilterAppliedProperty = BindableProperty.Create("FilterApplied", typeof(bool), typeof(ContentPage), false);
		public bool FilterApplied
		{
			get { return (bool)GetValue(FilterAppliedProperty); }
			set { SetValue(FilterAppliedProperty, value); }
		}

		/// <summary>
		/// This flips once after each load that reaches the screen, so observers watch for the
		/// change, not the value.
		/// </summary>
		public static readonly BindableProperty FilterCompletedProperty = BindableProperty.Create("FilterCompleted", typeof(bool), typeof(ContentPage), false);
		public bool FilterCompleted
		{
			get { return (bool)GetValue(FilterCompletedProperty); }
			set { SetValue(FilterCompletedProperty, value); }
		}

		protected override void OnAppearing()
		{
			// On iOS, a page that already had a filter button gets its toolbar rebuilt, which
			// refetches labels and picks the icon from the current App.FilterSettings, for example
			// after returning from the filter screen.
			if (Device.RuntimePlatform == "iOS" && ToolBarItemAdded)
			{
				ClearToolBarItems();
				AddToolBarItem();
			}

			base.OnAppearing();
		}

		/// <summary>
		/// The toolbar action sets this to false and OpenFilterScreen sets it back once the modal
		/// is shown, so repeated taps during the push open only one screen.
		/// </summary>
		private bool canNavigate = true;

		// Counts the document loads started, so a reply to an older one is dropped.
		private int documentsLoad;

		//Label that's used only when there are no documents to display.
		private Label noContentLabel = new Label
		{
			Text = "There are no matching documents.",
			VerticalTextAlignment = TextAlignment.Center,
			TextColor = Color.Black
		}; 

		public DocumentLabelList documentLabels = new DocumentLabelList();

		public DocumentsPage()
		{
			App.lastActiveTime = System.DateTime.Now;

			//Remove Back Button Title
			NavigationPage.SetBackButtonTitle(this, "");

			//Initialize Search Request
			searchRequest = new DocumentSectionSearch();
			// This default sort shows the newest posts first; GetDocuments splits it into column
			// PostDate and direction Desc.
			searchRequest.SortColumnDirection = "PostDate,Desc";

			//Initialize Filter Request.
			labelFilter = new DocumentLabelFilter();

			//Subscribe Filter And Search Request For Changes.
			searchRequest.PropertyChanged += SearchRequest_PropertyChanged;
			labelFilter.PropertyChanged += FilterApplied_PropertyChanged;

			//Get Data And Setup Page Content.
			GetDocuments();
			// GetDocuments runs synchronously only until its first await and does not touch
			// stackLayout or listView before it, so creating them after the call is in time.
			SetupPageContent();
		}


		/// <summary>
		/// Used by PushDocumentsPage, whose request carries the folder id, search text and sort, so
		/// no default sort is set here.
		/// </summary>
		public DocumentsPage(DocumentSectionSearch searchRequest)
		{
			App.lastActiveTime = System.DateTime.Now;

			//Initialize Search Request
			this.searchRequest = searchRequest;

			//Initialize Filter Request.
			labelFilter = new DocumentLabelFilter();

			//Subscribe Filter And Search Request For Changes.
			this.searchRequest.PropertyChanged += SearchRequest_PropertyChanged;
			labelFilter.PropertyChanged += FilterApplied_PropertyChanged;

			//Get Data And Setup Page Content.
			GetDocuments();
			SetupPageContent();
		}

		private void SearchRequest_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var request = sender as DocumentSectionSearch;

			// A null sort is ignored because GetDocuments splits SortColumnDirection and would
			// fail on null.
			if (e.PropertyName == "SearchText" || (e.PropertyName == "SortColumnDirection" && request.SortColumnDirection != null))
			{
				GetDocuments();
			}
		}

		private void FilterApplied_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Any label filter property change both flips FilterApplied and reloads.
			FilterApplied = !FilterApplied;
			GetDocuments();
		}

		private void SetupPageContent()
		{
			BackgroundColor = Color.WhiteSmoke;

			//Content StackLayout
			stackLayout = new StackLayout();

			//Construct List View
			listView = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				BackgroundColor = Color.WhiteSmoke,
				HasUnevenRows = true,
				ItemTemplate = new DataTemplate(typeof(DocumentsCell)),
				SeparatorVisibility = SeparatorVisibility.None,
				SeparatorColor = Color.Transparent
			};

			// Items are either folders, which open a child page, or files, which open a preview.
			listView.ItemTapped += ListView_ItemTapped;

			//Add Search Bar to Top of Content.
			stackLayout.Children.Add(ConstructSearchBar());

			// Zero spacing keeps the results directly under the search bar.
			stackLayout.Spacing = 0;

			//Add Content.
			Content = stackLayout;
		}

		private View ConstructSearchBar()
		{
			Grid layout = new Grid();
			layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// The search bar takes six sevenths of the width and the sort label the remaining
			// seventh.
			layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
			layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			layout.BackgroundColor = Color.WhiteSmoke;
			SearchBar searchBar = new SearchBar
			{
				WidthRequest = 160,
				HeightRequest = 40,
				BackgroundColor = Color.WhiteSmoke,
				Placeholder = "Search Documents",
				Margin = new Thickness(8, 10, 8, 10),
			};

			searchBar.TextChanged += SearchBar_TextChanged;
			// Text flows both through TextChanged and this binding, and each keystroke changes
			// SearchText and starts a reload.
			searchBar.SetBinding(SearchBar.TextProperty, "SearchText");
			searchBar.BindingContext = searchRequest;
			searchBar.TextColor = Color.Black;

			Label sort = new Label();
			sort.SetBinding(Label.TextProperty, "SortIcon");
			sort.BindingContext = searchRequest;
			// The sort label shows SortIcon as a glyph from this font, so the icon follows
			// whichever sort is set.
			sort.FontFamily = "renvovel-custom";
			sort.Margin = new Thickness(8, 10, 8, 10);
			sort.FontSize = 20;
			sort.TextColor = Color.FromHex("#999999");
			sort.VerticalTextAlignment = TextAlignment.Center;
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += TappedGestureRecognizer_Tapped;
			sort.GestureRecognizers.Add(tapGestureRecognizer);

			layout.Children.Add(searchBar, 0, 0);
			layout.Children.Add(sort, 1, 0);

			return layout;
		}

		private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			searchRequest.SearchText = e.NewTextValue;
		}

		private async void TappedGestureRecognizer_Tapped(object sender, System.EventArgs e)
		{
			// Dismissing the sheet or choosing Cancel matches no case and leaves the sort
			// unchanged; any other choice sets "column,direction", which triggers a reload through
			// SearchRequest_PropertyChanged.
			var action = await DisplayActionSheet(null, "Cancel", null, "Sort by Date Ascending", "Sort by Date Descending", "Sort by Name Ascending", "Sort by Name Descending", "Sort by Type");

			if (action != null)
			{
				switch (action)
				{
					case "Sort by Date Ascending":
						searchRequest.SortColumnDirection = "PostDate,Asc";
						break;
					case "Sort by Date Descending":
						searchRequest.SortColumnDirection = "PostDate,Desc";
						break;
					case "Sort by Name Ascending":
						searchRequest.SortColumnDirection = "FileName,Asc";
						break;
					case "Sort by Name Descending":
						searchRequest.SortColumnDirection = "FileName,Desc";
						break;
					// Sorting by type has no descending option.
					case "Sort by Type":
						searchRequest.SortColumnDirection = "FileType,Asc";
						break;
				}
			}
		}

		private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var selectedDocument = e.Item as DocumentItem;

			// Folder and AllDocuments items open a deeper list; all other item types are shown as
			// a document preview.
			if (selectedDocument.ItemType == "Folder" || selectedDocument.ItemType == "AllDocuments")
			{
				this.PushDocumentsPage(selectedDocument.ItemId, selectedDocument.Title);
			}

			else
			{
				var parent = this.Parent as CustomNavigationPage;
				// The preview is sized to the parent navigation page, e.g. ItemId 42 and height
				// 600 give "/DocumentPreview.aspx?Id=42&Height=600".
				var documentViewerPage = new WebContentPage(string.Format("/DocumentPreview.aspx?Id={0}&Height={1}", selectedDocument.ItemId, parent.UsableScreenHeight));
				documentViewerPage.Title = selectedDocument.Title;
				App.lastActiveTime = DateTime.Now;
				Navigation.PushAsync(documentViewerPage);

				// Only the first tap on an unread item lowers the count, because the flag is
				// cleared locally.
				if (selectedDocument.IsUnread)
				{
					selectedDocument.IsUnread = false;
					DecrementNotificationCountBy(1);
				}
			}
		}

		public void PushDocumentsPage(int? id, string title)
		{
			// The child starts with the folder id and this page's current search text and sort.
			var request = new DocumentSectionSearch(id, searchRequest.SearchText, searchRequest.SortColumnDirection);

			// These bindings make the child's request the source for this page's search text, sort
			// and sort icon, so changes made there can reach this page and reload it.
			searchRequest.SetBinding(DocumentSectionSearch.SearchTextProperty, "SearchText");
			searchRequest.SetBinding(DocumentSectionSearch.SortColumnDirectionProperty, "SortColumnDirection");
			searchRequest.SetBinding(DocumentSectionSearch.SortIconProperty, "SortIcon");

			searchRequest.BindingContext = request;

			DocumentsPage documentsPage = new DocumentsPage(request);
			documentsPage.Title = title.ToUpper();
			// The child forwards its notification count calls to the same handlers this page uses.
			documentsPage.DecrementNotificationCountBy += this.DecrementNotificationCountBy;
			documentsPage.RefreshNotificationCount += this.RefreshNotificationCount;
			Navigation.PushAsync(documentsPage);
		}

		public void PushDocumentInfoPage(string title, List<DocumentInfo> documentInfo)
		{
			DocumentInfoPage documentInfoPage = new DocumentInfoPage(documentInfo);
			documentInfoPage.Title = title;
			Navigation.PushAsync(documentInfoPage);
		}

		/// <summary>
		/// async void: callers cannot await this, so several loads may run at once; only the last one
		/// started fills the screen.
		/// </summary>
		private async void GetDocuments()
		{
			// This load's number is compared with documentsLoad after the reply arrives.
			var load = ++documentsLoad;
			try
			{
				using (var handler = new HttpClientHandler() { UseCookies = true, UseDefaultCredentials = true, CookieContainer = new CookieContainer() })
				{
					foreach (var cookie in App.cookies)
					{
						// Each app cookie is added, with its name trimmed, for the request's URI
						// so the handler sends it.
						handler.CookieContainer.Add(new Uri(App.Settings.MobileUri("/api/Documents/GetMobileDocumentsSectionData")), new Cookie(cookie.Key.Trim(), cookie.Value));
					};

					using (var httpClient = new HttpClient(handler))
					{
						httpClient.DefaultRequestHeaders.Add("Authorization", App.AuthorizationToken);

						////Filter Labels.
						string labelIds = "";
						string operatorClause = "";

						if (App.FilterSettings != null && App.FilterSettings.DocumentLabel.Count > 0)
						{
							// For example, labels 3 and 7 with All chosen append
							// "&labelIds=3&labelIds=7&LabelFilterOperator=All"; with no labels
							// set, both strings stay empty.
							operatorClause = "&LabelFilterOperator=" + (App.FilterSettings.AllButtonClicked == true ? "All" : "Any");

							foreach (var label in App.FilterSettings.DocumentLabel)
							{
								if (App.FilterSettings != null)
								{
									labelIds += "&labelIds=" + label.LabelId;
								}
							}
						}
						///End Filter Labels.

						var sortColumn = "";
						var sortDirection = "";
						// "PostDate,Desc" gives column PostDate and direction Desc; a value
						// without a comma gives an empty direction.
						var sortStatements = searchRequest.SortColumnDirection.Split(new char[] { ',' });
						sortColumn = sortStatements[0];

						if (sortStatements.Length > 1)
						{
							sortDirection = sortStatements[1];
						}

						// The search text is escaped for the query string, and null becomes an
						// empty value.
						var searchText = Uri.EscapeDataString(searchRequest.SearchText ?? "");

						// A null FolderId formats as an empty string, e.g.
						// "FolderId=&SearchText=abc&SortColumn=FileName&SortDirection=Asc".
						using (var response = await httpClient.GetAsync(App.Settings.MobileUri(string.Format("/api/Documents/GetMobileDocumentsSectionData?FolderId={0}&SearchText={1}&SortColumn={2}&SortDirection={3}{4}{5}", searchRequest.FolderId, searchText, sortColumn, sortDirection, labelIds, operatorClause))))
						{
							if (response.IsSuccessStatusCode)
							{
								App.lastActiveTime = DateTime.Now;
								var responseContent = await response.Content.ReadAsStringAsync();
								// A load started later, for newer search text or sort, has the
								// documents to show.
								if (load != documentsLoad)
								{
									return;
								}
								var documents = JsonConvert.DeserializeObject<MobileDocumentSection>(responseContent);

								// The toolbar is rebuilt on every load, and the filter button
								// appears only when the response grants label permission.
								ClearToolBarItems();
								if (documents.HasLabelsPermission)
								{
									AddToolBarItem();
								}

								////Reset Notification Count
								RefreshNotificationCount(documents.UnreadCount);

								////Clear Content Currently On Stacklayout
								if (stackLayout.Children.Count > 1)
								{
									// Removing index 1 drops the previous list or label, leaving
									// the search bar at index 0.
									stackLayout.Children.RemoveAt(1);
								}

								// Grouped sections get headers; a single group with items is shown
								// flat; anything else, such as one group with zero items, shows
								// the no-content label.
								if (documents.ShowGroupHeaders)
								{
									SetupGroupedListView(documents.Groups);
								}

								else if (documents.Groups.Count == 1 && documents.Groups[0].Items.Count > 0)
								{
									SetupListView(documents.Groups[0].Items);
								}

								else
								{
									SetupNoDocumentsContent();
								}

								FilterCompleted = !FilterCompleted;
							}
							else
							{
								//Invalid Session Token. Return To Login Page.
								App.SignoutReset();
								// Any non-success status is handled as an ended session: app state
								// is reset and the login page replaces the whole app.
								Xamarin.Forms.Application.Current.MainPage = new LoginPage(true);
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public void ClearToolBarItems()
		{
			ToolbarItems.Clear();
			ToolBarItemAdded = false;
		}

		public void AddToolBarItem()
		{
			GetLabels();
			// One glyph is shown normally and the other when at least one label is chosen in
			// App.FilterSettings.
			string icon = "\uF0B0";
			if (App.FilterSettings != null && App.FilterSettings.DocumentLabel.Count > 0)
			{
				icon = "\uF00C";
			}

			var item = new ToolbarItem(icon, null, () =>
			{
				//Get filter settings
				if (canNavigate)
				{
					//dissallow tapping until user has filtered
					canNavigate = false;

					//add filter screen
					OpenFilterScreen();
				}
			});
			ToolbarItems.Add(item);
			// OnAppearing uses this flag to know whether the button must be rebuilt.
			ToolBarItemAdded = true;
		}

		/// <summary>
		/// The filter screen lists documentLabels as stored at this moment; GetLabels is not
		/// awaited by AddToolBarItem, so this is whichever fetch last finished, or the initial
		/// DocumentLabelList.
		/// </summary>
		private async void OpenFilterScreen()
		{
			//add filter screen
			filterDocuments = new FilterDocumentVault(this.documentLabels.LabelList);
			filterDocuments.Title = "FILTER LABELS";
			var filterScreen = new NavigationPage(filterDocuments);

			filterScreen.SetBinding(NavigationPage.BarBackgroundColorProperty, "MenuBackgroundColor");
			filterScreen.SetBinding(NavigationPage.BarTextColorProperty, "MenuTextColor");
			// The modal's bar colours come from the app's shared mobile data.
			filterScreen.BindingContext = AppPage.mobileData;

			await Navigation.PushModalAsync(filterScreen, false);
			// PushModalAsync completes once the modal is shown, not when it closes.
			canNavigate = true;
		}

		public async void GetLabels()
		{
			try
			{
				using (var handler = new HttpClientHandler() { UseCookies = true, UseDefaultCredentials = true, CookieContainer = new CookieContainer() })
				{
					foreach (var cookie in App.cookies)
					{
						handler.CookieContainer.Add(
							new Uri(App.Settings.MobileUri("/api/Documents/GetLabels/")),
							new Cookie(cookie.Key.Trim(), cookie.Value));
					};
					using (var httpClient = new HttpClient(handler))
					{
						httpClient.DefaultRequestHeaders.Add("Authorization", App.AuthorizationToken);

						using (var response = await httpClient.GetAsync(App.Settings.MobileUri("/api/Documents/GetLabels/")))
						{
							if (response.IsSuccessStatusCode)
							{
								var responseContent = await response.Content.ReadAsStringAsync();
								// Only a successful reply replaces the labels; on failure or an
								// exception the previous list stays.
								this.documentLabels = JsonConvert.DeserializeObject<DocumentLabelList>(responseContent);
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Each group becomes a DocumentsDataList that carries its name for the header template.
		/// </summary>
		private void SetupGroupedListView(List<DocumentsData> groups)
		{
			var data = new ObservableCollection<DocumentsDataList>();

			foreach (var group in groups)
			{
				var item = new DocumentsDataList(group.GroupName, group.Items);
				data.Add(item);
			}

			listView.GroupHeaderTemplate = new DataTemplate(typeof(DocumentGroupHeaderCell));
			listView.ItemsSource = data;
			listView.IsGroupingEnabled = true;

			stackLayout.Children.Add(listView);
		}

		/// <summary>
		/// The items are copied into a new collection that becomes the list's source.
		/// </summary>
		private void SetupListView(ObservableCollection<DocumentItem> items)
		{
			var data = new ObservableCollection<DocumentItem>();

			foreach (var item in items)
			{
				data.Add(item);
			}

			listView.ItemsSource = data;
			listView.IsGroupingEnabled = false;

			stackLayout.Children.Add(listView);
		}

		private void SetupNoDocumentsContent()
		{
			// The Contains check ensures the label is never added twice.
			if (!stackLayout.Children.Contains(noContentLabel))
			{
				stackLayout.Children.Add(noContentLabel);
			}
		}
	}
}
