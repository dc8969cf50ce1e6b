/*
 * Fetches the games changed since a date and looks up a licence key on the sync server, building
 * each URL from the settings address, a route prefix and a query string. Each method creates its
 * own HttpClient with a one minute timeout, reads the body as Newtonsoft JSON, and catches
 * exceptions so callers get an empty, null or partly set result instead. A successful games fetch
 * also stores its time in the user settings.
 */
using GameSaveSyncerCore.Models;
using HandyControl.Controls;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Game_Save_Syncer.GameSaveSyncerRestAPI
{
    public static partial class GameSaveSyncerRestAPIController
    {
        /// <summary>
        /// The server's address, read from the user settings at each call.
        /// </summary>
        private static string baseUrl => Properties.Settings.Default.GameSaveSyncerServerUrl;
        private static string GameUrl = "/Games/";
        private static string LicenseUrl = "/License/";


        public static async Task<List<Game>> GetWindowsGames(DateTime dateToUse, string license = "")
        {
            var retGames = new List<Game>();
            var fullApiUrl = baseUrl + GameUrl;
            try
            {
                Log.Information("Attempting to get games from Game Save Syncer server");
                Log.Information($"Using date: {dateToUse}");
                // The time of day is dropped, and the invariant culture keeps the separators as
                // slashes whatever the user's locale.
                var dateUrl = dateToUse.Date.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                fullApiUrl += $"GetWindowsGames?lastupdated={dateUrl}&license={license}";

                using var httpClient = new HttpClient
                {
                    BaseAddress = new Uri(fullApiUrl),
                    Timeout = new TimeSpan(0, 0, 1, 00)
                };
                using var response = await httpClient.GetAsync(fullApiUrl);
                if (response.IsSuccessStatusCode)
                {
                    using var reader = new StreamReader(response.Content.ReadAsStreamAsync().Result);
                    var apiResponse = reader.ReadToEnd();
                    // A body of JSON null leaves retGames null, which the ?. on the next line
                    // tolerates and the caller then receives.
                    retGames = JsonConvert.DeserializeObject<List<Game>>(apiResponse);

                    Log.Information($"Got back {retGames?.Count} to update");
                    // Stored in UTC and only after a successful response; Save persists it to the
                    // user settings.
                    Properties.Settings.Default.LastUpdateFromGameSyncServer = DateTime.UtcNow;
                    Properties.Settings.Default.Save();
                }
                else
                {
                    // A failed status shows the server's body as a warning and leaves the stored
                    // update time unchanged.
                    Growl.Warning(response.Content.ReadAsStringAsync().Result);
                }

            }
            catch (Exception ex)
            {
                // Any failure, such as a timeout or a malformed server URL, is logged, and
                // retGames keeps whatever it held, normally the empty list.
                Log.Error($"Failed to get latest games from Gave Save Syncer server. Error: {ex.Message}", ex);
            }

            return retGames;
        }

        public static async Task<License> GetLicense(string license = "")
        {
            // Stays null on a failed status or any exception; LicenseStatus stores that null as
            // its licence.
            License returnLicense = null;
            var fullApiUrl = baseUrl + LicenseUrl;
            Log.Information($"Getting license status");

            fullApiUrl += $"GetLicenseByKey?key={license}";


            try
            {
                var httpClient = new HttpClient
                {
                    BaseAddress = new Uri(fullApiUrl),
                    Timeout = new TimeSpan(0, 0, 1, 00),
                    DefaultRequestHeaders = {
                        Accept =
                        {
                            new MediaTypeWithQualityHeaderValue("application/json")
                        }
                    }
                };

                // Waits with Result rather than await, so this method never awaits and its task is
                // already complete when it returns.
                var response = httpClient.GetAsync(fullApiUrl).Result;
                if (response.IsSuccessStatusCode)
                {
                    var reader = new StreamReader(response.Content.ReadAsStreamAsync().Result);
                    var apiResponse = reader.ReadToEnd();
                    returnLicense = JsonConvert.DeserializeObject<License>(apiResponse);
                }
            }
            catch (Exception)
            {
            }


            return returnLicense;
        }
    }
}
