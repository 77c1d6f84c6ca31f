/*
 * Bindable menu entry whose setters raise PropertyChanged with the property's name so bound views
 * refresh, and some setters cascade. Setting Count updates HasCount, which in turn decides
 * BadgeColor. Setting IsExpanded picks one of two arrow glyphs through ArrowIcon. Plain
 * auto-properties such as Icon or Uri raise no notification, so bound views show only the value
 * present when they bind.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using System.ComponentModel;

namespace AdvisorMobile
{
	public class MenuItem : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		int count;
		bool hasCount;
		string title;
		string currentBackgroundColor;
		string currentTextColor;
		string arrowIcon;
		bool isExpanded;
		bool arrowIconVisible;

		public string BackgroundColor { get; set; }
		public string SelectedBackgroundColor { get; set; }
		public string Icon { get; set; }
		public List<MenuItem> ChildMenuItems { get; set; }
		public string Uri { get; set; }
		public string TextColor { get; set; }
		public string SelectedTextColor { get; set; }
		public string FontFamily { get; set; }
		public Type TargetType { get; set; }
		public MobilePageType MobilePageTypeId { get; set; }
		public string Title 
		{ 
			get { return title; }
			set
			{
				title = value;
				OnPropertyChanged ("Title");
			}
		}
		public string CurrentBackgroundColor
		{ 
			get { return currentBackgroundColor; }
			set
			{
				currentBackgroundColor = value;
				OnPropertyChanged ("CurrentBackgroundColor");
			}
		}
		public string CurrentTextColor
		{ 
			get { return currentTextColor; }
			set
			{
				currentTextColor = value;
				OnPropertyChanged ("CurrentTextColor");
			}
		}
		/// <summary>
		/// The getter caps the shown value at 99 while the field keeps the full number, e.g. a
		/// stored 150 reads as 99.
		/// </summary>
		public int Count
		{
			get
			{
				if (count > 99)
					return 99;
				else
					return count;
			}
			set
			{
				count = value;
				OnPropertyChanged ("Count");
				// Any positive count turns HasCount on; zero or a negative count turns it off.
				if(count > 0)
				{
					HasCount = true;
				}
				else
				{
					HasCount = false;
				}
			}
		}
		public bool HasCount
		{
			get { return hasCount; }
			set
			{
				hasCount = value;
				OnPropertyChanged ("HasCount");
			}
		}
		/// <summary>
		/// Red while a badge count is shown; otherwise it matches the current background.
		/// </summary>
		public string BadgeColor
		{
			get
			{
				if (HasCount)
				{
					return Color.Red.ToHex();
				}
				else
				{
					return CurrentBackgroundColor;
				}
			}
		}
		public string ArrowIcon
		{ 
			get { return arrowIcon; }
			set
			{
				arrowIcon = value;
				OnPropertyChanged ("ArrowIcon");
			}
		}
		public bool IsExpanded
		{
			get { return isExpanded; }
			set
			{
				isExpanded = value;
				// Expanded and collapsed each set a different glyph; the ArrowIcon setter carries
				// the change notification.
				if (isExpanded)
				{
					ArrowIcon = "\uF106";
				}
				else
				{
					ArrowIcon = "\uF107";
				}
			}
		}
		public bool ArrowIconVisible
		{ 
			get { return arrowIconVisible; }
			set
			{
				arrowIconVisible = value;
				OnPropertyChanged ("ArrowIconVisible");
			}
		}
		public object PageData { get; set;}

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
			}
		}
		/// <summary>
		/// Subtracts from the capped getter value, so a stored 150 decremented by 30 becomes 69,
		/// not 120.
		/// </summary>
		public void DecrementNotificationCountBy(int amount) {
			Count -= amount;
		}
		public void RefreshNotificationCount(int newCount) {
			Count = newCount;
		}
	
	}
}
