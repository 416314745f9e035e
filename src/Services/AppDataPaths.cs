/*
 * Builds the storage paths for the database, backups, license, product images, store assets and
 * logs under one folder in the user's roaming application-data directory.
 */
using System;
using System.IO;

namespace POS.Desktop.Services
{
    public static class AppDataPaths
    {
        /// <summary>
        /// The root is created once, when the class is first used.
        /// </summary>
        public static string RootFolder { get; } = EnsureFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "POS.Desktop.Restaurant"));

        public static string DatabasePath => Path.Combine(RootFolder, "pos_database.db");

        /// <summary>
        /// Folder properties call EnsureFolder on every read, so a deleted folder is recreated the
        /// next time its path is requested.
        /// </summary>
        public static string BackupsFolder => EnsureFolder(Path.Combine(RootFolder, "Backups"));
        public static string LicenseFilePath => Path.Combine(RootFolder, "license.lic");
        public static string ProductImagesFolder => EnsureFolder(Path.Combine(RootFolder, "ProductImages"));

        public static string StoreAssetsFolder => EnsureFolder(Path.Combine(RootFolder, "StoreAssets"));

        public static string LogsFolder => EnsureFolder(Path.Combine(RootFolder, "Logs"));

        /// <summary>
        /// CreateDirectory does nothing when the folder already exists, so repeated calls are
        /// harmless.
        /// </summary>
        private static string EnsureFolder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
