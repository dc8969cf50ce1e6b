/*
 * Turns save-location templates into real directories. DoesDirectoryExists is the entry point.
 * ExtractSpecialFolder normalises slashes, then GetDirectoryFromSpecialFolder swaps known-folder,
 * launcher and game-install tokens for real paths taken from special folders, the registry or a
 * drive search. GetUserIdDirectories then expands each <user-id> token into the numeric subfolders
 * found on disk. The result maps each candidate directory to the user-id folder names used to
 * build it, after dropping bare system roots and, in DoesDirectoryExists, missing folders. A
 * template that cannot be resolved gives null rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serilog;

namespace Game_Save_Syncer.Utilities;

public static class DirectoryExtractor
{
    public static Dictionary<string, List<string>>? DoesDirectoryExists(string directory, string gameInstallPathHint = "")
    {
        // Templates holding a registry path or a dollar sign are refused here, so the registry
        // lookup in GetDirectoryFromSpecialFolder is only reached when ExtractSpecialFolder is
        // called directly.
        if (directory.Contains("HKEY_CURRENT_USER\\") || directory.Contains("$"))
        {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(directory))
        {
            var folders = ExtractSpecialFolder(directory, gameInstallPathHint);
            if (folders == null || folders.Count == 0)
            {
                return null;
            }

            // Only keys naming an existing directory are kept, and their user-id lists go with
            // them. When none exist, an empty dictionary is returned, not null.
            foreach (string folder in folders.Keys)
            {
                if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                {
                    folders.Remove(folder);
                }
            }

            return folders;
        }
        return null;
    }

    public static Dictionary<string, List<string>>? ExtractSpecialFolder(string directory, string gameInstallPathHint = "")
    {
        string? validDirectory = null;
        // Forward slashes become backslashes so the token replacements and the last-separator
        // search further on see only one separator style.
        directory = directory.Replace("/", "\\");
        validDirectory = GetDirectoryFromSpecialFolder(directory, gameInstallPathHint);
        if (!string.IsNullOrWhiteSpace(validDirectory))
        {
            // Any exception while listing user-id folders, such as denied access, becomes null
            // instead of propagating.
            try
            {
                var folders = GetUserIdDirectories(validDirectory);
                foreach (string f in folders.Keys)
                {
                    // Keys equal to a bare known folder such as Documents or AppData are dropped,
                    // so a whole system folder is never returned as a save location.
                    if (DoesDirectoryEqualEnvironmentDirectoryRoot(f))
                    {
                        folders.Remove(f);
                    }
                }
                return folders;
            }
            catch (Exception)
            {
                return null;
            }
        }
        return null;
    }

    public static string GetDirectoryFromSpecialFolder(string directory, string gameInstallPathHint = "")
    {
        string validDirectory = string.Empty;
        if (directory.Contains("%USERPROFILE%", StringComparison.CurrentCultureIgnoreCase))
        {
            validDirectory = directory.Replace("%USERPROFILE%", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), StringComparison.CurrentCultureIgnoreCase);
        }

        if (directory.Contains("%LOCALAPPDATA%", StringComparison.CurrentCultureIgnoreCase))
        {
            validDirectory = directory.Replace("%LOCALAPPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringComparison.CurrentCultureIgnoreCase);
        }

        if (directory.Contains("%APPDATA%", StringComparison.CurrentCultureIgnoreCase))
        {
            validDirectory = directory.Replace("%APPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringComparison.CurrentCultureIgnoreCase);
        }

        if (directory.Contains("%PROGRAMDATA%", StringComparison.CurrentCultureIgnoreCase))
        {
            validDirectory = directory.Replace("%PROGRAMDATA%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringComparison.CurrentCultureIgnoreCase);
        }

        if (directory.Contains("<Steam-folder>", StringComparison.CurrentCultureIgnoreCase))
        {
            validDirectory = directory.Replace("<Steam-folder>", "");
            Microsoft.Win32.RegistryKey? localKey;
            // A 64-bit process reads the launcher key under WOW6432Node and a 32-bit one reads the
            // plain key. The token is removed and the stored InstallPath is put in front of what
            // remains, with no separator added.
            if (Environment.Is64BitProcess)
            {
                localKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Valve\\Steam");
            }
            else
            {
                localKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Valve\\Steam");
            }

            if (localKey == null)
            {
                return null;
            }
            validDirectory = localKey.GetValue("InstallPath")?.ToString() + validDirectory;
            localKey.Dispose();
        }

        if (directory.Contains("<Ubisoft-Connect-folder>", StringComparison.CurrentCultureIgnoreCase))
        {
            validDirectory = directory.Replace("<Ubisoft-Connect-folder>", "");
            // Only the WOW6432Node view is opened for this launcher, and its InstallDir value is
            // prefixed the same way.
            using var localKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Ubisoft\\Launcher");
            if (localKey == null)
            {
                return null;
            }
            validDirectory = localKey.GetValue("InstallDir")?.ToString() + validDirectory;
        }

        if (directory.Contains("HKEY_CURRENT_USER", StringComparison.CurrentCultureIgnoreCase))
        {
            // The hive's name is not part of the subkey path under it.
            using var subKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(directory.Replace("HKEY_CURRENT_USER\\", "", StringComparison.CurrentCultureIgnoreCase));
            if (subKey == null)
            {
                return null;
            }
            // Opens the rest of the directory string as a subkey under HKEY_CURRENT_USER and reads
            // its "saveGameLocation" value.
            validDirectory = subKey.GetValue("saveGameLocation").ToString();
        }

        if (directory.Contains("<path-to-game>", StringComparison.CurrentCultureIgnoreCase))
        {
            // If there is not game install path hint, then we can be sure the directory will not be found.
            if (!string.IsNullOrWhiteSpace(gameInstallPathHint))
            {
                // Searches the configured drives for a folder named exactly like the hint. If none
                // is found, validDirectory is left as it was, so a template with only this token
                // falls back to the raw input further down.
                var gameDirectory = FilesAndFolders.FindGameDirectory(gameInstallPathHint);
                if (gameDirectory != null)
                {
                    validDirectory = gameDirectory.FullName + "\\" + directory.Replace("<path-to-game>", "");
                }
            }
            else
            {
                return null;
            }
        }

        // A template that names a save file rather than a folder is cut back to its parent by
        // dropping everything from the last backslash on.
        if (validDirectory.Contains(".sav", StringComparison.CurrentCultureIgnoreCase) ||
            validDirectory.Contains(".xml", StringComparison.CurrentCultureIgnoreCase) ||
            validDirectory.Contains(".dat", StringComparison.CurrentCultureIgnoreCase) ||
            validDirectory.Contains(".xml", StringComparison.CurrentCultureIgnoreCase))
        {
            int lastSeparatorIndex = validDirectory.LastIndexOf("\\");
            validDirectory = validDirectory.Substring(0, lastSeparatorIndex);
        }

        // When no token matched, validDirectory is still empty and the input is returned as a
        // literal path.
        if (string.IsNullOrWhiteSpace(validDirectory))
        {
            validDirectory = directory;
        }

        return validDirectory;
    }

    /// <summary>
    /// Splits the path at its first &lt;user-id&gt;. The text before the token is the parent folder
    /// and the text after it is the tail. For a single token, each all-digit subfolder of the
    /// parent becomes the key parent\digits\tail, mapped to a list holding that folder name.
    /// Example: C:\Game\&lt;user-id&gt;\save with subfolders 123 and abc gives {"C:\Game\123\save":
    /// ["123"]}. A path with no token maps to itself with an empty list.
    /// </summary>
    public static Dictionary<string, List<string>> GetUserIdDirectories(string path)
    {
        Dictionary<string, List<string>> pathToIds = new();

        string firstPart = "";
        string lastPart = "";

        int indexOfSearch = path.IndexOf("<user-id>");
        if (indexOfSearch == -1)
        {
            pathToIds.Add(path, new());
            return pathToIds;
        }
        firstPart = path.Substring(0, indexOfSearch);
        // The 9 is the length of "<user-id>", so lastPart starts right after the token. The next
        // line then drops the first character of lastPart, the separator that followed the token.
        lastPart = path.Substring(indexOfSearch + 9, path.Length - (indexOfSearch + 9));
        lastPart = !string.IsNullOrWhiteSpace(lastPart) ? lastPart.Substring(1, lastPart.Length - 1) : string.Empty;

        // multiple user directories.
        if (lastPart.Contains("<user-id>") || lastPart.Contains("<Epic account hexadecimal number>"))
        {
            // When the tail holds a second token, the first one is filled by GetUserId and the
            // method recurses on the rebuilt path. An empty user id ends the search with an empty
            // dictionary.
            string userId = GetUserId(firstPart, lastPart);
            string appendedDirectory = userId + "\\" + lastPart;
            if (string.IsNullOrEmpty(userId))
            {
                return pathToIds;
            }
            return GetUserIdDirectories(appendedDirectory);
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(firstPart))
            {
                Log.Information("Attempting to find directory " + firstPart);
                DirectoryInfo di = new(firstPart);

                if (!di.Exists)
                {
                    return pathToIds;
                }

                // Only subfolders whose names are all digits count as user ids; any other
                // subfolder is ignored.
                foreach (var userDir in di.GetDirectories().Where(d => d.Name.All(char.IsDigit)).ToList())
                {
                    Log.Information($"Attempting to get user id directory {userDir}");
                    if (userDir == null)
                    {
                        Log.Information($"No such directory found: {userDir}");
                        continue;
                    }
                    else
                    {
                        string appendedDirectory = userDir.FullName + "\\" + lastPart;
                        if (pathToIds.ContainsKey(appendedDirectory))
                        {
                            pathToIds[appendedDirectory].Add(userDir.Name);
                        }
                        else
                        {
                            pathToIds.Add(appendedDirectory, new List<string> { userDir.Name });
                        }
                    }
                }
            }

            return pathToIds;
        }
    }

    /// <summary>
    /// When the tail still holds &lt;user-id&gt;, returns the full path of the first subfolder of
    /// firstPart, whatever its name. A missing firstPart gives an empty string. In every other case
    /// firstPart is returned unchanged.
    /// </summary>
    private static string GetUserId(string firstPart, string lastPart)
    {
        if (lastPart.Contains("<user-id>"))
        {
            DirectoryInfo di = new(firstPart);
            if (!di.Exists)
            {
                return string.Empty;
            }

            return di.GetDirectories().FirstOrDefault()!.FullName;
        }

        return firstPart;
    }

    private static bool DoesDirectoryEqualEnvironmentDirectoryRoot(string directory)
    {
        // Comparisons are exact and case-sensitive, so a trailing backslash or different casing
        // keeps the folder.
        if (directory == Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) ||
            directory == Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) ||
            directory == Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) ||
            directory == Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) ||
            directory == Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\AppData\\LocalLow" ||
            directory == Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\Saved Games\\" ||
            directory == Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) ||
            directory == "%USERPROFILE%\\Documents")
        {
            return true;
        }
        return false;
    }

    public static DirectoryInfo[] FindDirectoryByPartialDirectorySearch(string partialDirectory)
    {
        DirectoryInfo[] foundDirectories = new DirectoryInfo[] { };

        foreach (DriveInfo d in DriveInfo.GetDrives())
        {
            string foldersToSearch = "*";
            if (d.Name == "C:\\")
            {
                foldersToSearch = "C:\\Program Files (x86)\\";
            }

            Directory.EnumerateDirectories(d.Name,
            foldersToSearch, SearchOption.AllDirectories).Where(x => x.Contains(partialDirectory));
        }

        return foundDirectories;
    }

    /// <summary>
    /// Swaps colons for underscores so a game name can be used as a folder name.
    /// RestoreFolderNameWithSpecialCharacters maps every underscore back to a colon.
    /// </summary>
    public static string ReplaceSpecialCharactersInFolderName(string name)
    {
        return name.Replace(":", "_");
    }

    public static string RestoreFolderNameWithSpecialCharacters(string name)
    {
        return name.Replace("_", ":");
    }
}
