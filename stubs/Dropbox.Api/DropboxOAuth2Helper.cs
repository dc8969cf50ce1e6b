// Stand-in for Dropbox.Api.DropboxOAuth2Helper and its OAuth types. It authorises at once: the
// authorize address is the redirect address itself, carrying a code and the state as query
// parameters, and the code flow turns that code into tokens.
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Web;

namespace Dropbox.Api
{
    public enum OAuthResponseType
    {
        Code
    }

    public enum TokenAccessType
    {
        Offline
    }

    public enum IncludeGrantedScopes
    {
        None,
        User
    }

    public class OAuth2Response
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string Uid { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public string[] ScopeList { get; set; }
    }

    public static class DropboxOAuth2Helper
    {
        public static Uri GetAuthorizeUri(OAuthResponseType oauthResponseType, string clientId, Uri redirectUri, string state,
            TokenAccessType tokenAccessType = TokenAccessType.Offline, string[] scopeList = null,
            IncludeGrantedScopes includeGrantedScopes = IncludeGrantedScopes.None)
        {
            var address = new UriBuilder(redirectUri);
            string code = Guid.NewGuid().ToString("N");
            address.Query = "code=" + code + "&state=" + Uri.EscapeDataString(state ?? string.Empty);
            return address.Uri;
        }

        /// <summary>
        /// Reads the code and state from the address the browser was sent back to and returns the
        /// tokens of the local user.
        /// </summary>
        public static Task<OAuth2Response> ProcessCodeFlowAsync(Uri responseUri, string appKey, string appSecret, string redirectUri, string state)
        {
            NameValueCollection query = HttpUtility.ParseQueryString(responseUri.Query);
            string code = query["code"];
            if (string.IsNullOrEmpty(code))
            {
                throw new HttpException(400, "The address carries no authorization code.", responseUri);
            }
            if (state != null && query["state"] != state)
            {
                throw new HttpException(400, "The state does not match the one sent.", responseUri);
            }

            return Task.FromResult(new OAuth2Response
            {
                AccessToken = "access-" + code,
                RefreshToken = "refresh-" + code,
                Uid = Environment.UserName,
                ExpiresAt = DateTime.UtcNow.AddHours(4)
            });
        }
    }
}
