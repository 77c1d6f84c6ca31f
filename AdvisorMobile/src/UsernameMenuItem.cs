namespace AdvisorMobile
{
	/// <summary>
	/// The menu's user row: the user's name as Title and the date of the data below it.
	/// </summary>
	public class UsernameMenuItem : MenuItem
	{
		string enterpriseAsOfDate;

		public string EnterpriseAsOfDate
		{
			get { return enterpriseAsOfDate; }
			set
			{
				enterpriseAsOfDate = value;
				OnPropertyChanged ("EnterpriseAsOfDate");
			}
		}
	}
}
