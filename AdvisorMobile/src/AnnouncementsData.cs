using System.Collections.Generic;
using AdvisorMobile.Helpers;

namespace AdvisorMobile
{
	/// <summary>
	/// The Announcements menu item's PageData: the user's client and system announcements.
	/// </summary>
	public class AnnouncementsData
	{
		public IEnumerable<ClientAnnouncementData> ClientAnnouncements { get; set; }
		public IEnumerable<SystemAnnouncementData> SystemAnnouncements { get; set; }
	}
}
