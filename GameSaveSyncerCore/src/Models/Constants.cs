/*
 * Holds one shared path: a folder under the local application data directory.
 */
using System;

namespace GameSaveSyncerCore.Models
{
    public static class Constants
    {
        public static string TMPDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\Miravio_Software_LLC";
    }
}
