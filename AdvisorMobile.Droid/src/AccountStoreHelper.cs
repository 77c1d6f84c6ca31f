/*
 * Stores one user name and password for the "AdvisorMobile" service in the Xamarin.Auth account
 * store and reads them back. Saving writes an Account that carries the password in its "Password"
 * property. The getters and the removal each open a new store and act on the first account found
 * for that service. They return null, or do nothing, when no account exists.
 */
using Android.App;
using Xamarin.Auth;
using System.Linq;

namespace AdvisorMobile.Droid
{
    public class AccountStoreHelper
    {
        public void SaveCredentials(string userName, string password)
        {
            // Blank or whitespace-only input is ignored without any signal, so nothing is saved
            // and any earlier credentials stay.
            if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password))
            {
                Account account = new Account
                {
                    Username = userName
                };
                account.Properties.Add("Password", password);
                AccountStore.Create().Save(account, "AdvisorMobile");
            }
        }

        public string UserName
        {
            get
            {
                var account = AccountStore.Create().FindAccountsForService("AdvisorMobile").FirstOrDefault();
                return (account == null) ? null : account.Username;
            }
        }
        public string Password
        {
            get
            {
                var account = AccountStore.Create().FindAccountsForService("AdvisorMobile").FirstOrDefault();
                return (account == null) ? null : account.Properties["Password"];
            }
        }

        public void RemoveCredentials()
        {
            var account = AccountStore.Create().FindAccountsForService("AdvisorMobile").FirstOrDefault();
            if (account != null)
            {
                AccountStore.Create().Delete(account, "AdvisorMobile");
            }
        }
    }
}
