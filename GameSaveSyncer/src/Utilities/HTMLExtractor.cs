/*
 * Scrapes game save-file locations from the wiki and keeps the local game repository and the app
 * itself current. Game data runs from a wiki listing (FetchAllGames → FetchGamesFromCargoQuery)
 * into a per-title page scrape (FetchGame → GetGameData → GetHTMLPageForGame), and only titles
 * with at least one save location are passed on to IDbRepository. A second path pulls recently
 * changed entries as JSON from the sync server and hands each one to AddGameOrUpdate.
 * CheckForUpdate and GetReleaseNotes read the product page to compare versions and offer an
 * installer download. Timestamps of the last wiki pull, update check and server sync live in the
 * application Settings, which are the only state shared beyond the URL fields.
 */
using GameSaveSyncerCore.DataAccessLayer;
using GameSaveSyncerCore.Models;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Serilog;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Windows;

namespace Game_Save_Syncer.Utilities
{
    /// <summary>
    /// All members are static and every call opens its own HttpClient, and nothing caches
    /// responses, so each scrape makes a fresh request.
    /// </summary>
    public static class HTMLExtractor
    {
        /// <summary>
        /// This field is public and writable. The three fields below are built from it once, when
        /// the class initialises, so assigning baseURL later does not change them.
        /// </summary>
        public static string baseURL = "https://www.pcgamingwiki.com";
        public static string gameUrl = $"{baseURL}/wiki/";
        public static string cargoqueryUrl = $"{baseURL}/w/api.php";
        /// <summary>
        /// The doubled braces leave a literal {0} in the string. GetHTMLPageForEditHistoryOfGame
        /// replaces that placeholder directly instead of using string.Format.
        /// </summary>
        public static string historyUrl = $"{baseURL}/w/index.php?title={{0}}&action=history";

        /// <summary>
        /// Downloads the wiki article for a title, turning spaces into underscores as wiki page
        /// names use them, e.g. 'Hollow Knight' → '/wiki/Hollow_Knight'. Any failure, including a
        /// 404 or a network error, is swallowed and an empty document is returned, which callers
        /// see as a page with no tables.
        /// </summary>
        public static HtmlDocument GetHTMLPageForGame(string game)
        {
            var doc = new HtmlDocument();
            try
            {
                game = game.Replace(' ', '_');
                using (var client = new HttpClient())
                {
                    var task = client.GetStringAsync(gameUrl + game);
                    doc.LoadHtml(task.Result);
                }
            }
            catch (Exception)
            {
            }

            return doc;

        }
        /// <summary>
        /// Builds a Game from the article's save-game table. Name keeps the caller's string with
        /// its spaces, because the underscore swap in GetHTMLPageForGame changes only that method's
        /// copy. When no table is found, the Game comes back with an empty GameSaveLocations list,
        /// which FetchGame turns into null.
        /// </summary>
        public static async Task<Game> GetGameData(string game)
        {
            var doc = GetHTMLPageForGame(game);

            // Several tables may carry this id, and the last one in document order is used.
            var platformTable = doc.DocumentNode.Descendants("table")
                ?.Where(t => t.Id == "table-gamedata")
                ?.LastOrDefault();

            var newGame = new Game();
            newGame.Name = game;

            if (platformTable != null)
            {
                // Each body row is one platform: a row header naming it and a first data cell
                // holding one or more paths.
                var rows = platformTable
                    .Descendants()
                    .Where(n => n.Name == "tr" && n.GetClasses().Contains("table-gamedata-body-row"))
                    .ToList();

                foreach (var row in rows)
                {
                    var platform = row.Descendants().FirstOrDefault(n => n.Name == "th" && n.Attributes["scope"]?.Value == "row")?.InnerText;
                    var cell = row.Descendants().FirstOrDefault(n => n.Name == "td");
                    // Every element with the monospace class becomes one location, so a cell
                    // listing two paths yields two entries for the same platform.
                    var savedataLocations = cell?.Descendants()
                        ?.Where(n => n.HasClass("template-infotable-monospace"))
                        ?.Select(s => s.InnerText)?.ToList() ?? new List<string>();

                    // A cell without monospace markup falls back to its whole text as a single
                    // location. A blank cell adds nothing, so that row contributes no entries.
                    if(savedataLocations.Count == 0)
                    {
                        if(!string.IsNullOrWhiteSpace(cell?.InnerText))
                        {
                            savedataLocations.Add(cell.InnerText);
                        }
                    }

                    foreach(var saveloc in savedataLocations)
                    {
                        if (!string.IsNullOrEmpty(saveloc))
                        {
                            var gameSaveLocation = new GameSaveLocation();
                            if (!string.IsNullOrWhiteSpace(platform))
                            {
                                // Spaces are removed so a multi-word header can match an enum name
                                // written without them. A header that matches no Platform name
                                // leaves the location at the default Platform value instead of
                                // dropping it.
                                if (Enum.TryParse(typeof(Platform), platform.Replace(" ",""), out var platformEnum))
                                {
                                    gameSaveLocation.Platform = (Platform)platformEnum;
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(saveloc))
                            {
                                // Entities such as &amp; are decoded first, so the regex and Trim
                                // work on plain text.
                                string decodedString = System.Net.WebUtility.HtmlDecode(saveloc);
                                // Strips footnote markers. The \D matches the character before
                                // 'Note', so '%APPDATA%\Game[Note 1]' becomes '%APPDATA%\Game'. A
                                // marker at the very start of the string has no preceding
                                // character and stays.
                                decodedString = System.Text.RegularExpressions.Regex.Replace(decodedString, "\\DNote *\\d*]", "");
                                gameSaveLocation.SaveLocation = decodedString.Trim();
                            }

                            if (gameSaveLocation != null)
                            {
                                newGame.GameSaveLocations.Add(gameSaveLocation);
                                // Ends up as the UTC time of the last added location; FetchGame
                                // overwrites it again.
                                newGame.LastUpdated = DateTime.UtcNow;
                            }
                        }
                    }
                }
            }

            return newGame;
        }

        /// <summary>
        /// Pages through the wiki listing and hands each non-empty batch to AddGames, stopping at
        /// the first call that returns no games. Exceptions from FetchGamesFromCargoQuery
        /// propagate, and then LastPullFromWiki is not written. When the method does return, it
        /// returns true.
        /// </summary>
        public static async Task<bool> FetchAllGames(IDbRepository dbRepository, DateTime dateTimeOverride)
        {

            int offset = 0;
            while (true)
            {
                var games = await FetchGamesFromCargoQuery(offset, dateTimeOverride);
                if (games.Count == 0) break;

                Console.WriteLine($"Succesfully returned back: {games.Count}");
                // 500 matches the per-request cap noted in FetchGamesFromCargoQuery. The offset
                // counts query rows rather than kept games, since rows without save locations are
                // filtered out.
                offset += 500;
                Console.WriteLine();
                Console.WriteLine($"Fetching the next {offset} games");
                dbRepository.AddGames(games);
            }

            // Stored as local time, unlike the UTC values the other settings in this class
            // receive.
            Properties.Settings.Default.LastPullFromWiki = DateTime.Now;
            Properties.Settings.Default.Save();
            return true;


        }

        /// <summary>
        /// Follows the same fetch-and-swallow pattern as GetHTMLPageForGame, but also URL-escapes
        /// the title after the underscore swap, e.g. 'Tom &amp; Jerry' → 'Tom_%26_Jerry'.
        /// </summary>
        public static HtmlDocument GetHTMLPageForEditHistoryOfGame(string game)
        {
            var doc = new HtmlDocument();
            try
            {
                game = game.Replace(' ', '_');
                using (var client = new HttpClient())
                {
                    var url = historyUrl.Replace("{0}", Uri.EscapeDataString(game));
                    var task = client.GetStringAsync(url);
                    doc.LoadHtml(task.Result);
                }
            }
            catch (Exception)
            {
            }

            return doc;

        }
        /// <summary>
        /// Reads the timestamp of the newest revision: the first element with the
        /// mw-changeslist-date class inside the first ul with id pagehistory. If the download
        /// failed or the list is absent, the result is DateTime.MinValue, which compares earlier
        /// than any real edit.
        /// </summary>
        public static DateTime? GetLastEditedFromPCGamingWiki(string game)
        {
            var doc = GetHTMLPageForEditHistoryOfGame(game);

            if (doc != null)
            {
                var historyListClasses = doc.DocumentNode.Descendants("ul")?.Where(t => t.Id == "pagehistory");

                if (historyListClasses != null)
                {
                    var latestChanges = historyListClasses
                        ?.FirstOrDefault()
                        ?.Descendants()
                        ?.FirstOrDefault(n => n.GetClasses().Contains("mw-changeslist-date"))?.InnerText;

                    if (latestChanges != null)
                    {
                        // Parsed with the current culture. Text that does not parse throws
                        // FormatException to the caller, since nothing here catches it.
                        return DateTime.Parse(latestChanges);
                    }

                    else
                    {
                        return DateTime.MinValue;
                    }
                }

            }


            return null;
        }

        /// <summary>
        /// Returns one page of wiki titles that have save data and a Windows release on or after
        /// the threshold, ordered by release date. Each row costs a further page scrape through
        /// FetchGame, and only titles with at least one save location are kept, so a page of up to
        /// 500 rows can yield fewer games or none.
        /// </summary>
        public static async Task<List<Game>> FetchGamesFromCargoQuery(int offset, DateTime dateTimeOverride, string format = "json")
        {

            var games = new List<Game>();
            var maxValue = "max"; // Number of data points to get back at a time (cargoquery only returns up to 500 at a time)
            var action = "cargoquery";
            var dateThreshold = dateTimeOverride.AddDays(-60).ToString("yyyy-MM-dd"); // Only check games released from 60 days before the datetime override
            // The field aliases GameName, CoverURL, Publishers, Released_Windows and Developers
            // are the names read back through dynamic member access below. Renaming one here
            // breaks that lookup only at run time, not at compile time.
            var url = $"{cargoqueryUrl}?action={action}&limit={maxValue}&tables=Infobox_game,Tags&join_on=Infobox_game._pageID=Tags._pageID&where=Tags.Save_data='true' AND Infobox_game.Released_Windows+>%3D+'{dateThreshold}'&fields=Infobox_game._pageName=GameName,Infobox_game.Publishers=Publishers,Infobox_game.Released_Windows=Released_Windows,Infobox_game.Developers=Developers,Infobox_game.Cover_URL=CoverURL&order by=Infobox_game.Released_Windows ASC&offset={offset}&format={format}"; // We don't need to know about the generated data uri cover urls

            using (var httpClient = new HttpClient())
            {
                // A non-success status throws HttpRequestException from EnsureSuccessStatusCode,
                // which ends FetchAllGames' loop with that exception.
                var response = await httpClient.GetAsync(url);

                // Check for a successful response
                response.EnsureSuccessStatusCode();

                // Read the response content
                var responseBody = await response.Content.ReadAsStringAsync();

                // Do something with the retrieved data
                if (!string.IsNullOrWhiteSpace(responseBody))
                {
                    // Deserialised as dynamic, so each row is a JObject whose title property holds
                    // the aliased fields, and .Value unwraps each JValue.
                    dynamic pages = JsonConvert.DeserializeObject(responseBody);

                    if (pages != null && pages.cargoquery != null)
                    {
                        var cargoquery = pages.cargoquery;
                        if (cargoquery.Count == 0)
                        {
                            return games;
                        }

                        Console.WriteLine("Got back results!");
                        Console.WriteLine();

                        foreach (var page in cargoquery)
                        {
                            var title = page.title;
                            // The page name from the query is scraped as it stands; its spaces
                            // become underscores inside GetHTMLPageForGame.
                            Game game = await FetchGame(title.GameName.Value);

                            if (game != null && game.GameSaveLocations.Count >= 1)
                            {
                                game.CoverURL = title.CoverURL.Value;
                                game.Publishers = title.Publishers.Value;
                                game.ReleasedWindows = title.Released_Windows.Value;
                                game.Developers = title.Developers.Value;
                                games.Add(game);
                            }
                        }
                    }
                    else
                    {
                        return games;
                    }

                }
                else
                {
                    return games;
                }

            }

            return games;

        }

        /// <summary>
        /// Looks up one title by its exact page name, quoted and URL-escaped in the where clause.
        /// Returns the scraped Game with its listing metadata, or null when the query has no row,
        /// the body is blank, or the page yields no save locations.
        /// </summary>
        public static async Task<Game> FetchGameFromCargoQuery(string gameName, string format = "json")
        {
            var action = "cargoquery";
            var url = $"{cargoqueryUrl}?action={action}&limit=1&tables=Infobox_game&where=Infobox_game._pageName=%22{Uri.EscapeDataString(gameName)}%22&fields=Infobox_game._pageName=GameName,Infobox_game.Publishers=Publishers,Infobox_game.Released_Windows=Released_Windows,Infobox_game.Developers=Developers,Infobox_game.Cover_URL=CoverURL&format={format}"; // We don't need to know about the generated data uri cover urls

            using (var httpClient = new HttpClient())
            {
                var response = httpClient.GetAsync(url).Result;

                // Check for a successful response
                response.EnsureSuccessStatusCode();

                // Read the response content
                var responseBody = await response.Content.ReadAsStringAsync();

                // Do something with the retrieved data
                if (!string.IsNullOrWhiteSpace(responseBody))
                {
                    dynamic pages = JsonConvert.DeserializeObject(responseBody);

                    if (pages != null && pages.cargoquery != null)
                    {
                        var cargoquery = pages.cargoquery;
                        if (cargoquery.Count == 0)
                        {
                            return null;
                        }

                        Console.WriteLine("Got back results!");
                        Console.WriteLine();

                        foreach (var page in cargoquery)
                        {
                            var title = page.title;
                            // The scrape uses the caller's gameName rather than the name in the
                            // row. With limit=1 and an exact-name match, both refer to the same
                            // page.
                            var game = await FetchGame(gameName);

                            if (game != null && game.GameSaveLocations.Count >= 1)
                            {
                                game.CoverURL = title.CoverURL.Value;
                                game.Publishers = title.Publishers.Value;
                                game.ReleasedWindows = title.Released_Windows.Value;
                                game.Developers = title.Developers.Value;
                                return game;
                            }
                        }

                        return null;

                    }
                    else
                    {
                        return null;
                    }

                }
                else
                {
                    return null;
                }

            }

        }

        /// <summary>
        /// Wraps GetGameData so every caller gets either null or a Game with at least one save
        /// location, stamped with the current UTC time.
        /// </summary>
        public static async Task<Game> FetchGame(string gameName)
        {
            var game = await GetGameData(gameName);

            if (game != null && game.GameSaveLocations.Count >= 1)
            {
                game.LastUpdated = DateTime.UtcNow;
                return game;
            }

            return null;
        }
        /// <summary>
        /// Fetches the product page, reads the version from the first link whose HTML contains
        /// 'Download V', and compares it with the running assembly. If the online version is newer,
        /// it offers to download the installer into a folder the user picks. Every exception,
        /// including a missing link, is logged, but the user sees an error box only when
        /// notifyIfNoUpdateExists is true.
        /// </summary>
        public static void CheckForUpdate(bool notifyIfNoUpdateExists = false)
        {
            var doc = new HtmlDocument();
            try
            {
                using (var client = new HttpClient())
                {
                    var task = client.GetStringAsync("https://software-vendor.example/");
                    doc.LoadHtml(task.Result);
                }
                var downloadNode = doc.DocumentNode.SelectNodes("//a[@href]")
                        .FirstOrDefault(u => u.InnerHtml.Contains("Download V"));
                var downloadURL = downloadNode.GetAttributeValue("href", null);

                // Takes the text after the last slash and restores spaces, e.g.
                // '.../Setup%201.4.exe' → 'Setup 1.4.exe'.
                int fileNameStartIndex = downloadURL.LastIndexOf('/') + 1;
                var fileName = downloadURL.Substring(fileNameStartIndex, downloadURL.Length - fileNameStartIndex).Replace("%20", " ");

                var versionNumberFromWebsite = downloadNode.InnerText.Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("Download V", "").Trim().Split(".");
                var currentRunningVersion = Assembly.GetEntryAssembly().GetName().Version.ToString().Replace("Version:", "").Trim().Split(".");

                var isUpdateAvailable = false;

                for (int i = 0; i < versionNumberFromWebsite.Length; i++)
                {
                    var onlineVersionSplit = versionNumberFromWebsite[i];
                    var currentRunningVersionSplit = currentRunningVersion[i];

                    if (int.Parse(onlineVersionSplit) > int.Parse(currentRunningVersionSplit))
                    {
                        isUpdateAvailable = true;
                        break;
                    }
                    //We dont want to notify users of update if the running version is greater than the version online for some reason
                    else if (int.Parse(currentRunningVersionSplit) > int.Parse(onlineVersionSplit))
                    {
                        //Running version is greater than version online. Probably testing new version
                        break;
                    }

                }

                var message = string.Empty;
                var caption = "Game Save Syncer - ";
                var buttons = MessageBoxButton.OK;
                var image = MessageBoxImage.Information;

                // Stamped as a UTC date before any dialog, so even a silent check that finds
                // nothing counts as done.
                Game_Save_Syncer.Properties.Settings.Default.LastUpdateCheck = DateTime.UtcNow.Date;
                Game_Save_Syncer.Properties.Settings.Default.Save();

                // Checks made with notifyIfNoUpdateExists false return here when there is nothing
                // new. Only calls with it set ever show 'No new updates available'.
                if (!isUpdateAvailable && !notifyIfNoUpdateExists)
                {
                    return;
                }

                if (isUpdateAvailable)
                {
                    // The release notes come from a second download of the same page. A failure
                    // there yields an empty list instead of aborting the prompt.
                    var releaseNotes = GetReleaseNotes();
                    var notesJoined = String.Join("\n", releaseNotes);

                    message = $"Do you want to download latest update?\n\nRelease Notes:\n\n{notesJoined}";
                    caption += "Update available";
                    buttons = MessageBoxButton.YesNo;
                    image = MessageBoxImage.Information;
                }
                else if (notifyIfNoUpdateExists)
                {
                    message = $"No new updates available";
                    caption += $"No Updates";
                    buttons = MessageBoxButton.OK;
                    image = MessageBoxImage.Information;
                }

                // Yes is the default button. An OK-only box returns OK, so neither branch below
                // runs for it.
                var result = MessageBox.Show(message, caption, buttons, image, MessageBoxResult.Yes);

                if (result == MessageBoxResult.Yes)
                {

                    // The dialog starts in the Downloads folder under the user's profile.
                    var folderBrowser = new System.Windows.Forms.FolderBrowserDialog
                    {
                        Description = "Select a folder to save new installer to",
                        SelectedPath = Environment.GetEnvironmentVariable("USERPROFILE") + @"\Downloads" + Path.DirectorySeparatorChar,
                        ShowNewFolderButton = true,
                        UseDescriptionForTitle = true
                    };
                    try
                    {
                        if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            var targetFolder = Path.GetFullPath(folderBrowser.SelectedPath);
                            // Path.GetFileName drops any directory parts left in the name taken
                            // from the link. The check below writes the file only when the
                            // combined path sits directly in the chosen folder, compared
                            // case-insensitively.
                            var filePath = Path.GetFullPath(Path.Combine(targetFolder, Path.GetFileName(fileName)));

                            if (string.Equals(Path.GetDirectoryName(filePath), Path.TrimEndingDirectorySeparator(targetFolder), StringComparison.OrdinalIgnoreCase))
                            {
                                using (var client = new HttpClient())
                                {
                                    using (var s = client.GetStreamAsync(downloadURL))
                                    {
                                        // FileMode.Create overwrites an installer of the same name
                                        // already in that folder.
                                        using (var fs = new FileStream(filePath, FileMode.Create))
                                        {
                                            s.Result.CopyTo(fs);
                                        }
                                    }
                                }
                            }

                        }
                    }
                    finally
                    {
                        // Disposed whether the user cancels, confirms, or the download throws.
                        folderBrowser?.Dispose();
                    }
                }

                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Checking for updates failed");
                if (notifyIfNoUpdateExists)
                    MessageBox.Show($"Checking for updates failed: {ex.Message}", "Game Save Syncer - Update check failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Walks a fixed chain on the product page: the element with id Release-Notes, its first
        /// accordion-body descendant, five nested first-child divs, the first ul, then every li.
        /// Any missing link in that chain throws, is swallowed, and the notes gathered so far,
        /// usually none, are returned.
        /// </summary>
        public static List<string> GetReleaseNotes()
        {
            var releaseNotes = new List<string>();
            var doc = new HtmlDocument();

            try
            {
                using (var client = new HttpClient())
                {
                    var task = client.GetStringAsync("https://software-vendor.example/");
                    doc.LoadHtml(task.Result);

                    var releaseNotesClass = doc.GetElementbyId("Release-Notes")
                                .Descendants().Where(d => d.GetClasses().Contains("accordion-body")).FirstOrDefault();

                    var releaseNotesDiv = releaseNotesClass.ChildNodes.FirstOrDefault(c => c.Name == "div");
                    var tabContentDiv = releaseNotesDiv.ChildNodes.FirstOrDefault(c => c.Name == "div");
                    var releaseNotesUnOrderedDiv = tabContentDiv.ChildNodes.FirstOrDefault(c => c.Name == "div")
                        .ChildNodes.FirstOrDefault(c => c.Name == "div");

                    var notes = releaseNotesUnOrderedDiv.ChildNodes.FirstOrDefault(c => c.Name == "div")
                        .ChildNodes.Where(c => c.Name == "ul")
                        .FirstOrDefault()
                        .ChildNodes.Where(c => c.Name == "li");

                    foreach (var note in notes)
                    {
                        // Each note gets a bullet prefix and loses its line breaks, so
                        // CheckForUpdate's newline join shows one note per line.
                        var noteText = $"● {note.InnerText}";
                        noteText = noteText.Trim();
                        releaseNotes.Add(noteText.Replace("\n", ""));
                    }

                }

            }
            catch (Exception)
            {

            }

            return releaseNotes;
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it or observe its exceptions, so
        /// every failure is caught and logged here.
        /// </summary>
        public static async void GetLatestGameUpdatesFromGameSaveSyncer(IDbRepository dbRepository)
        {
            try
            {
                Log.Information($"Attempting to fetch latest updates from server.");

                var days = 30;
                // Asks for games changed since 30 days before the last successful sync. The window
                // therefore overlaps earlier runs, and re-sent games go through AddGameOrUpdate
                // again.
                var latestUpdate = Properties.Settings.Default.LastUpdateFromGameSyncServer.AddDays(-days);
                var querystring = $"{latestUpdate.ToString("yyyy-MM-dd")}";

                // The date travels as a path segment in yyyy-MM-dd form.
                var url = $"https://sync-server.example/recentlyUpdatedManualGames/{querystring}";

                using var client = new HttpClient();
                client.BaseAddress = new Uri(url);
                client.Timeout = TimeSpan.FromMinutes(1);
                using var response = await client.GetAsync(url);
                var stream = response.Content.ReadAsStreamAsync();
                using var reader = new StreamReader(stream.Result);
                var result = reader.ReadToEnd();


                // A body that is not a JSON array of Game throws here, and a null result throws in
                // the loop. Both land in the catch, leaving the saved sync date unchanged so the
                // next run asks for the same window.
                var games = JsonConvert.DeserializeObject<List<Game>>(result);

                foreach (var game in games)
                {
                    dbRepository.AddGameOrUpdate(game);
                }

                // Written only after every game has been stored, and saved as a UTC date without a
                // time.
                Properties.Settings.Default.LastUpdateFromGameSyncServer = DateTime.UtcNow.Date;
                Properties.Settings.Default.Save();
                Log.Information($"Succesfully fetched latest updates from server.");
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Unable to fetch latest update information from server");
            }
        }
    }
}
