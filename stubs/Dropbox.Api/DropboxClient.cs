// Stand-in for Dropbox.Api.DropboxClient and DropboxClientConfig: a client of the local user's
// account, which needs no server.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Dropbox.Api.Users;

namespace Dropbox.Api
{
    public class DropboxClientConfig
    {
        public DropboxClientConfig(string userAgent)
        {
        }

        public HttpClient HttpClient { get; set; }
    }

    public class DropboxClient
    {
        public DropboxClient(string oauth2AccessToken, string oauth2RefreshToken, string appKey, string appSecret, DropboxClientConfig config)
        {
            Users = new UsersUserRoutes();
        }

        public UsersUserRoutes Users { get; }

        /// <summary>
        /// Asks for a new access token with the given scopes; the stand-in always grants it.
        /// </summary>
        public Task<bool> RefreshAccessToken(string[] scopeList)
        {
            return Task.FromResult(true);
        }
    }
}
