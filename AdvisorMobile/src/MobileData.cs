/*
 * Holds the state shared by the menu and page chrome: colors, client name, data date, current
 * title, the menu items and a total notification count. Every scalar setter raises PropertyChanged
 * with its own name. UpdateNotificationCount has the shape of a PropertyChanged handler for the
 * menu items and rebuilds the total whenever one of them reports a Count change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace AdvisorMobile
{
	public class MobileData : INotifyPropertyChanged
	{
		string clientDisplayName;
		string enterpriseAsOfDate;
		string menuBackgroundColor;
		string menuTextColor;
		int notificationCount;
		string currentPageTitle;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Starts with a white menu and black text until other colors are assigned.
		/// </summary>
		public MobileData ()
		{
			menuBackgroundColor = "#ffffff";
			menuTextColor = "#000000";
		}

		public UsernameMenuItem UsernameMenuItem { get; set; }
		public ObservableCollection<MenuItem> MenuItems { get; set; }
		public AnnouncementsData Announcements { get; set; }
		public string MenuBackgroundColor
		{ 
			get { return menuBackgroundColor; }
			set
			{
				menuBackgroundColor = value;
				if (PropertyChanged != null) 
				{
					PropertyChanged (this, new PropertyChangedEventArgs("MenuBackgroundColor"));
				}
			}
		}
		public string MenuTextColor
		{
			get { return menuTextColor; }
			set
			{
				menuTextColor = value;
				if (PropertyChanged != null) 
				{
					PropertyChanged (this, new PropertyChangedEventArgs("MenuTextColor"));
				}
			}
		}
		public string ClientDisplayName
		{
			get { return clientDisplayName; }
			set
			{
				// The value is stored upper-cased, e.g. "Smith" reads back as "SMITH"; a null
				// assignment throws before anything is stored.
				clientDisplayName = value.ToUpper();
				if (PropertyChanged != null) 
				{
					PropertyChanged (this, new PropertyChangedEventArgs("ClientDisplayName"));
				}
			}
		}
		public string EnterpriseAsOfDate
		{
			get { return enterpriseAsOfDate; }
			set
			{
				enterpriseAsOfDate = value;
				if (PropertyChanged != null) 
				{
					PropertyChanged (this, new PropertyChangedEventArgs("EnterpriseAsOfDate"));
				}
			}
		}
		public int NotificationCount
		{
			get { return notificationCount; }
			set
			{
				notificationCount = value;
				if (PropertyChanged != null) 
				{
					PropertyChanged (this, new PropertyChangedEventArgs("NotificationCount"));
				}
			}
		}
		public string CurrentPageTitle
		{
			get { return currentPageTitle; }
			set
			{
				currentPageTitle = value;
				if (PropertyChanged != null) 
				{
					PropertyChanged (this, new PropertyChangedEventArgs("CurrentPageTitle"));
				}
			}
		}

		public void UpdateNotificationCount(object sender, PropertyChangedEventArgs e)
		{
			// Other property changes are ignored; MenuItems must already be set when a Count
			// change arrives.
			if (e.PropertyName == "Count")
			{
				int total = 0;
				foreach (var item in MenuItems)
				{
					// Sums each item's capped Count, so counts of 150 and 2 give 101, not 152.
					total += item.Count;
				}
				NotificationCount = total;
			}
		}
	}
}
