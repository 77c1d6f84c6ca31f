/*
 * Numbers the app's page kinds from 1 to 11, so the default value 0 matches none of them.
 */
namespace AdvisorMobile
{
    public enum MobilePageType
    {
        Dashboard = 1,
        AccountPerformance = 2,
        AssetAllocation = 3,
        Holdings = 4,
        NetWorth = 5,
        Transactions = 6,
        ServiceTeams = 7,
        Announcements = 8,
        AssetsLiabilities = 9,
        LinkOutsideAccounts = 10,
        Documents = 11
    }
}
