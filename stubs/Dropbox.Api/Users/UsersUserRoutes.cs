// Stand-in for Dropbox.Api.Users (UsersUserRoutes, FullAccount, Name, FullTeam): the current
// account is the local user of this computer.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Dropbox.Api.Users
{
    public class UsersUserRoutes
    {
        /// <summary>
        /// Unlike Dropbox.Api, which asks the Dropbox servers for the signed-in account, this stub
        /// makes no request and builds the account from the local user name and the machine name.
        /// </summary>
        public Task<FullAccount> GetCurrentAccountAsync()
        {
            string user = Environment.UserName;
            return Task.FromResult(new FullAccount
            {
                AccountId = "dbid:" + user,
                Country = RegionInfo.CurrentRegion.TwoLetterISORegionName,
                Email = user + "@" + Environment.MachineName,
                IsPaired = false,
                Locale = CultureInfo.CurrentCulture.Name,
                Name = new Name
                {
                    DisplayName = user,
                    FamiliarName = user,
                    GivenName = user,
                    Surname = string.Empty
                },
                ReferralLink = string.Empty,
                Team = null
            });
        }
    }

    public class FullAccount
    {
        public string AccountId { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public bool IsPaired { get; set; }
        public string Locale { get; set; }
        public Name Name { get; set; }
        public string ReferralLink { get; set; }
        public FullTeam Team { get; set; }
    }

    public class Name
    {
        public string DisplayName { get; set; }
        public string FamiliarName { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
    }

    public class FullTeam
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
