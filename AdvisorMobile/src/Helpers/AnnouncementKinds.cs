using AdvisorMobile.Classes;

namespace AdvisorMobile.Helpers
{
	/// <summary>
	/// An announcement posted to the client by the advisory firm.
	/// </summary>
	public class ClientAnnouncementData : AnnouncementData
	{
	}

	/// <summary>
	/// An announcement posted by the portal to all its users.
	/// </summary>
	public class SystemAnnouncementData : AnnouncementData
	{
	}
}
