// Stand-in for Microsoft.OneDrive.Sdk.Authentication.MsaAuthenticationProvider (the Microsoft
// account sign-in, a service that cannot be reached here): it signs the local user in at once.
using System;
using System.Threading.Tasks;

namespace Microsoft.OneDrive.Sdk.Authentication
{
    public class MsaAuthenticationProvider
    {
        public MsaAuthenticationProvider(string clientId, string returnUrl, string[] scopes)
        {
        }

        /// <summary>
        /// The signed-in session, or null when signed out.
        /// </summary>
        public AccountSession CurrentAccountSession { get; private set; }

        public Task AuthenticateUserAsync(object httpProvider)
        {
            CurrentAccountSession = new AccountSession { AccessToken = Guid.NewGuid().ToString("N") };
            return Task.CompletedTask;
        }

        public Task SignOutAsync()
        {
            CurrentAccountSession = null;
            return Task.CompletedTask;
        }
    }

    public class AccountSession
    {
        public string AccessToken { get; set; }
    }
}
