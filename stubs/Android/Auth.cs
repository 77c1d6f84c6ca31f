// Stand-in for Xamarin.Auth's Account and AccountStore: accounts kept per service for the life of
// the process.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class AccountStore
    {
        static readonly List<(string Service, Account Account)> accounts = new List<(string, Account)>();

        public static AccountStore Create() => new AccountStore();

        internal static void Clear()
        {
            lock (accounts)
            {
                accounts.Clear();
            }
        }

        /// <summary>
        /// Saving replaces the service's account of the same user name.
        /// </summary>
        public void Save(Account account, string serviceId)
        {
            lock (accounts)
            {
                accounts.RemoveAll(a => a.Service == serviceId && a.Account.Username == account.Username);
                accounts.Add((serviceId, account));
            }
        }

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (accounts)
            {
                return accounts.Where(a => a.Service == serviceId).Select(a => a.Account).ToList();
            }
        }

        public void Delete(Account account, string serviceId)
        {
            lock (accounts)
            {
                // Matches the very same Account object, where Xamarin.Auth deletes by user name
                // and service, so an equal copy is not removed here.
                accounts.RemoveAll(a => a.Service == serviceId && a.Account == account);
            }
        }
    }
}
