/*
 * Copies the database file into the backups folder at most once per local calendar day, naming
 * each copy by date, and then deletes copies older than the retention window. Any failure is
 * ignored.
 */
using System;
using System.IO;
using System.Linq;

namespace POS.Desktop.Services
{
    public static class BackupService
    {
        private const int KeepDaysCount = 30;

        public static void RunDailyBackupIfNeeded()
        {
            try
            {
                string sourceDbPath = AppDataPaths.DatabasePath;
                if (!File.Exists(sourceDbPath)) return;

                string backupFolder = AppDataPaths.BackupsFolder;
                // Because the name holds only the date, a second call on the same day finds the
                // file already there and does nothing.
                string todayBackupFilename = $"pos_database_{DateTime.Now:yyyy-MM-dd}.db";
                string fullTargetBackupPath = Path.Combine(backupFolder, todayBackupFilename);

                // Run daily if we haven't already
                if (!File.Exists(fullTargetBackupPath))
                {
                    // This releases pooled SQLite connections to the file before it is copied.
                    Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                    // Overwriting is off. If a file with this name appears after the check, Copy
                    // throws and the outer catch swallows the error.
                    File.Copy(sourceDbPath, fullTargetBackupPath, false);
                    
                    // Cleanup older than KeepDaysCount days
                    CleanupOldBackups(backupFolder);
                }
            }
            catch
            {
                // Silently fail backups so POS keeps running
            }
        }

        private static void CleanupOldBackups(string backupFolder)
        {
            // Age comes from each file's creation time, not from the date in its name. With 30
            // days, a copy created 31 days ago is deleted.
            var cutoffDate = DateTime.Now.AddDays(-KeepDaysCount);
            var filesToDelete = Directory.GetFiles(backupFolder, "pos_database_*.db")
                                         .Where(f => File.GetCreationTime(f) < cutoffDate);
                                         
            foreach (var fileToDelete in filesToDelete)
            {
                // A file that cannot be deleted is skipped, so the remaining files are still
                // processed.
                try { File.Delete(fileToDelete); } catch { }
            }
        }
    }
}
