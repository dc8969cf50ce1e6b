/*
 * Signs the user in to Dropbox through the OAuth2 code flow, using a local HttpListener to catch
 * the browser redirect, and keeps the resulting tokens in application settings. Authenticate runs
 * Authorize, which calls AcquireAccessToken, builds a DropboxClient from the stored tokens, checks
 * it with account lookups and a narrower-scope refresh, and only then sets the DropboxClient field
 * that IsAuthenticated tests. On an interactive sign-in, AcquireAccessToken opens the browser and
 * must handle two loopback requests in order: first the redirect, answered with index.html, then
 * the page's callback carrying the full redirect URL. Every storage operation of the interface
 * throws NotSupportedException.
 */
using Dropbox.Api;
using Game_Save_Syncer.Properties;
using GameSaveSyncerCore.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Settings = Game_Save_Syncer.Properties.Settings;

namespace Game_Save_Syncer.BackupRestoreActions
{
    public class DropboxActions : IDropboxActions, IActions
    {
        /// <summary>
        /// True only after Authorize has finished its last account lookup, because the field is
        /// assigned nowhere else and never reset.
        /// </summary>
        public bool IsAuthenticated()
        {
            return this.DropboxClient != null;
        }

        /// <summary>
        /// Sign-in failures that AcquireAccessToken catches end quietly with the client unchanged;
        /// an exception that Authorize does not catch reaches the caller through this task.
        /// </summary>
        public Task Authenticate()
        {
            return this.Authorize();
        }




        const string ApiKey = "YOUR_DROPBOX_APP_KEY";
        const string ApiSecret = "YOUR_DROPBOX_APP_SECRET";
        /// <summary>
        /// Both redirect URIs share host and port with LoopbackHost, so one listener prefix
        /// receives both, and the handlers tell them apart only by AbsolutePath.
        /// </summary>
        readonly Uri RedirectUri = new Uri("http://127.0.0.1:52475/authorize");
        readonly Uri JSRedirectUri = new Uri("http://127.0.0.1:52475/token");
        const string LoopbackHost = "http://127.0.0.1:52475/";
        /// <summary>
        /// Null until Authorize succeeds; IsAuthenticated depends on this.
        /// </summary>
        DropboxClient DropboxClient;

        private async Task Authorize()
        {
            string[] scopeList = new[]
            {
                "files.metadata.read",
                "files.content.read",
                // The scope list should include account_info.read
                "account_info.read",
            };

            // An empty or null result means the sign-in threw and was logged, so no client is
            // built.
            var accessToken = await this.AcquireAccessToken(scopeList, IncludeGrantedScopes.None);
            if (string.IsNullOrEmpty(accessToken))
            {
                return;
            }

            // This client is handed to the DropboxClientConfig, so every SDK request made through
            // it gets the 20-minute timeout.
            var httpClient = new HttpClient() { Timeout = TimeSpan.FromMinutes(20) };

            try
            {
                var config = new DropboxClientConfig("GameSaveSyncer")
                {
                    HttpClient = httpClient
                };

                // Built from the tokens saved in settings, not from the value returned above,
                // which only serves as the go/no-go check.
                var dbx = new DropboxClient(Settings.Default.OneDriveAccessToken, Settings.Default.OneDriveRefreshToken, ApiKey, ApiSecret, config);

                // An HttpException here jumps to the catch below and leaves the DropboxClient
                // field null.
                await this.GetCurrentAccount(dbx);

                Console.WriteLine("Refreshing without scope account_info.read");
                string[] newScopes = new[]
                {
                    "files.metadata.read",
                    "files.content.read",
                };
                // The refresh drops account_info.read, so the next account lookup is expected to
                // throw.
                await dbx.RefreshAccessToken(newScopes);

                // Any exception from this lookup is caught and logged as the expected outcome, so
                // the flow carries on either way.
                try
                {
                    // This call should fail because it requires account_info.read
                    await this.GetCurrentAccount(dbx);
                }
                catch (Exception)
                {
                    Console.WriteLine("Correctly failed with invalid scope");
                }

                // Now re-do the OAuth2 flow with include_granted_scopes=user
                Console.WriteLine("Attempting to try again with include_granted_scopes");
                // The returned value is not checked; the client below is rebuilt from settings
                // again.
                accessToken = await this.AcquireAccessToken(newScopes, IncludeGrantedScopes.User);

                dbx = new DropboxClient(Settings.Default.OneDriveAccessToken, Settings.Default.OneDriveRefreshToken, ApiKey, ApiSecret, config);

                await this.GetCurrentAccount(dbx);
                // The only assignment of the field, reached only after this final lookup
                // succeeded.
                this.DropboxClient = dbx;

                Console.WriteLine("Oauth Test Complete!");
            }
            catch (HttpException e)
            {
                // Only HttpException is caught here; any other exception propagates to the caller
                // of Authenticate.
                Console.WriteLine("Exception reported from RPC layer");
                Console.WriteLine("    Status code: {0}", e.StatusCode);
                Console.WriteLine("    Message    : {0}", e.Message);
                if (e.RequestUri != null)
                {
                    Console.WriteLine("    Request uri: {0}", e.RequestUri);
                }
            }

        }

        /// <summary>
        /// Returns the stored token unchanged when settings already hold one, and then scopeList
        /// and includeGrantedScopes go unused; otherwise it runs the browser sign-in and returns
        /// the account Uid, or null on any failure.
        /// </summary>
        private async Task<string> AcquireAccessToken(string[] scopeList, IncludeGrantedScopes includeGrantedScopes)
        {
            var token = Settings.Default.OneDriveAccessToken;
            var refreshToken = Settings.Default.OneDriveRefreshToken;
            if (string.IsNullOrEmpty(token))
            {
                try
                {
                    Console.WriteLine("Waiting for credentials.");
                    // A random 32-hex-digit value that ProcessCodeFlowAsync checks against the
                    // state in the redirect URL.
                    var state = Guid.NewGuid().ToString("N");
                    // Offline access asks Dropbox for a refresh token alongside the access token.
                    var authorizeUri = DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Code, ApiKey, RedirectUri, state, tokenAccessType: TokenAccessType.Offline, scopeList: scopeList, includeGrantedScopes: includeGrantedScopes);

                    // Disposed on every way out, so a failed sign-in frees the loopback port.
                    using var http = new HttpListener();
                    http.Prefixes.Add(LoopbackHost);
                    // The listener is started before the browser opens, so the redirect cannot
                    // arrive before anything is listening.
                    http.Start();

                    // UseShellExecute lets the OS open the URL in the default browser.
                    System.Diagnostics.Process.Start(new ProcessStartInfo()
                    {
                        FileName = authorizeUri.ToString(),
                        UseShellExecute = true
                    });

                    await HandleOAuth2Redirect(http);

                    // Must come after the first handler, since only the served page makes this
                    // second request.
                    var redirectUri = await HandleJSRedirect(http);

                    Console.WriteLine("Exchanging code for token");
                    // The same RedirectUri is passed as at authorization, as the OAuth2 code
                    // exchange requires.
                    var tokenResult = await DropboxOAuth2Helper.ProcessCodeFlowAsync(redirectUri, ApiKey, ApiSecret, RedirectUri.ToString(), state);
                    Console.WriteLine("Finished Exchanging Code for Token");

                    // Runs on the UI thread through the WPF Dispatcher, because MainWindow belongs
                    // to that thread.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Application.Current.MainWindow.BringIntoView();
                    }));

                    token = tokenResult.AccessToken;
                    refreshToken = tokenResult.RefreshToken;
                    var uid = tokenResult.Uid;
                    Console.WriteLine("Uid: {0}", uid);
                    Console.WriteLine("AccessToken received");

                    // The saved refresh token is replaced only when the response carries one.
                    if (tokenResult.RefreshToken != null)
                    {
                        Console.WriteLine("RefreshToken received");

                        // Store for later
                        Settings.Default.OneDriveRefreshToken = refreshToken;
                    }

                    if (tokenResult.ExpiresAt != null)
                    {
                        Console.WriteLine("ExpiresAt: {0}", tokenResult.ExpiresAt);
                    }

                    if (tokenResult.ScopeList != null)
                    {
                        Console.WriteLine("Scopes: {0}", string.Join(" ", tokenResult.ScopeList));
                    }

                    // Store for later
                    Settings.Default.OneDriveAccessToken = token;
                    // Persists both tokens, so later runs take the stored-token branch and skip
                    // the browser.
                    Settings.Default.Save();

                    http.Stop();

                    return uid;
                }
                catch (Exception e)
                {
                    // Any failure here, including a missing index.html or callback parameter, is
                    // logged and turned into null.
                    Console.WriteLine("Error: {0}", e.Message);
                    return null;
                }
            }

            return token;
        }

        /// <summary>
        /// Skips requests to other paths without answering them, waiting until one hits the
        /// authorize path.
        /// </summary>
        private async Task HandleOAuth2Redirect(HttpListener http)
        {
            var context = await http.GetContextAsync();

            // We only care about request to RedirectUri endpoint.
            while (context.Request.Url.AbsolutePath != this.RedirectUri.AbsolutePath)
            {
                context = await http.GetContextAsync();
            }

            context.Response.ContentType = "text/html";

            // Respond with a page which runs JS and sends URL fragment as query string
            // to TokenRedirectUri.
            using (var file = File.OpenRead("index.html"))
            {
                // index.html is opened relative to the current working directory.
                file.CopyTo(context.Response.OutputStream);
            }

            // Closing the output stream completes the response sent to the browser.
            context.Response.OutputStream.Close();
        }


        private async Task<Uri> HandleJSRedirect(HttpListener http)
        {
            var context = await http.GetContextAsync();

            // We only care about request to TokenRedirectUri endpoint.
            while (context.Request.Url.AbsolutePath != this.JSRedirectUri.AbsolutePath)
            {
                context = await http.GetContextAsync();
            }

            // If the url_with_fragment parameter is absent, new Uri(null) throws, ending the
            // sign-in through the caller's catch.
            var redirectUri = new Uri(context.Request.QueryString["url_with_fragment"]);
            return redirectUri;
        }

        /// <summary>
        /// Logs account details; any failure is rethrown, so callers decide whether it is fatal.
        /// </summary>
        private async Task GetCurrentAccount(DropboxClient client)
        {
            try
            {
                Console.WriteLine("Current Account:");
                var account = await client.Users.GetCurrentAccountAsync();
                Console.WriteLine("Account id    : {0}", account.AccountId);
                Console.WriteLine("Country       : {0}", account.Country);
                Console.WriteLine("Email         : {0}", account.Email);
                Console.WriteLine("Is paired     : {0}", account.IsPaired ? "Yes" : "No");
                Console.WriteLine("Locale        : {0}", account.Locale);
                Console.WriteLine("Name");
                Console.WriteLine("  Display  : {0}", account.Name.DisplayName);
                Console.WriteLine("  Familiar : {0}", account.Name.FamiliarName);
                Console.WriteLine("  Given    : {0}", account.Name.GivenName);
                Console.WriteLine("  Surname  : {0}", account.Name.Surname);
                Console.WriteLine("Referral link : {0}", account.ReferralLink);

                // Team is the only part that is null-checked; the other account fields are read
                // directly.
                if (account.Team != null)
                {
                    Console.WriteLine("Team");
                    Console.WriteLine("  Id   : {0}", account.Team.Id);
                    Console.WriteLine("  Name : {0}", account.Team.Name);
                }
                else
                {
                    Console.WriteLine("Team - None");
                }


                return;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // No storage option uses Dropbox, which has only sign-in.
        public Task DeleteGameSavesPastThreshold(string directoryToCheck) => throw new NotSupportedException();

        public List<GameSaveInformation> ReadJSONFile(string directory) => throw new NotSupportedException();

        public string CreateDirectory(string directory) => throw new NotSupportedException();

        public void UploadFile(FileInfo file, string destination) => throw new NotSupportedException();

        public object GetLatestBackup(string directory) => throw new NotSupportedException();

        public void RestoreGameSave(object latestBackup, UserGame game) => throw new NotSupportedException();

        public Task SaveJSONFile(object gameSaveInformation, string directory) => throw new NotSupportedException();

        public Task SaveZipFile(string directoryToSave, string destinationDirectory) => throw new NotSupportedException();

        public void DeleteFile(string directory) => throw new NotSupportedException();

        public Task SaveZipFromFileStream(string parentFolderId, Stream memoryStream, string fileName) => throw new NotSupportedException();

        public List<GameBackup> GetGameBackupInfo() => throw new NotSupportedException();

        public void RestoreCustomBackupSave(object latestBackup, CustomBackupLocation customBackup) => throw new NotSupportedException();

        /// <summary>
        /// Throws as well, so nothing clears the DropboxClient field or the stored tokens, and
        /// IsAuthenticated stays true once set.
        /// </summary>
        public void Signout() => throw new NotSupportedException();
    }
}
