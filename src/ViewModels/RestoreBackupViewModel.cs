/*
 * Lists the saved database backups and copies a chosen one over the live database. The constructor
 * fills Backups once from the backups folder. Restore needs SelectedBackup to be set. It first
 * copies the current database to a timestamped file and then overwrites the database with the
 * selected backup. RestoreCompleted becomes true only after both copies succeed.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using POS.Desktop.Services;

namespace POS.Desktop.ViewModels
{
    public partial class RestoreBackupViewModel : ObservableObject
    {
        public ObservableCollection<BackupFileRow> Backups { get; } = new();
        [ObservableProperty] private BackupFileRow? selectedBackup;
        [ObservableProperty] private string statusMessage = string.Empty;
        public bool RestoreCompleted { get; private set; }

        public RestoreBackupViewModel() { LoadBackups(); }

        private void LoadBackups()
        {
            Backups.Clear();
            // Files are sorted by their path string in descending order, not by file date. The
            // before_restore safety copies do not match this pattern, so they never show up in the
            // list.
            var files = Directory.GetFiles(AppDataPaths.BackupsFolder, "pos_database_*.db")
                .OrderByDescending(f => f);
            foreach (var f in files)
            {
                var info = new FileInfo(f);
                Backups.Add(new BackupFileRow
                {
                    FilePath = f,
                    FileName = Path.GetFileName(f),
                    CreatedAt = File.GetCreationTime(f),
                    SizeDisplay = $"{info.Length / 1024.0:0.#} كيلوبايت",
                });
            }
            if (!Backups.Any()) StatusMessage = "ما فيه أي نسخة احتياطية محفوظة بعد.";
        }

        [RelayCommand]
        private void Restore()
        {
            if (SelectedBackup is null)
            {
                StatusMessage = "اختر نسخة احتياطية من القائمة أولًا";
                return;
            }
            try
            {
                // حماية: نسخ احتياطي من الحالة الحالية قبل ما نستبدلها
                var backupBeforeRestore = Path.Combine(AppDataPaths.BackupsFolder, $"before_restore_{DateTime.Now:yyyyMMdd_HHmmss}.db");
                // Pooled SQLite connections are cleared first so that no open handle keeps the
                // database file locked during the copy and overwrite.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                if (File.Exists(AppDataPaths.DatabasePath))
                    File.Copy(AppDataPaths.DatabasePath, backupBeforeRestore, overwrite: true);

                // If this overwrite throws, the safety copy made just above stays on disk, and the
                // catch only shows the exception message.
                File.Copy(SelectedBackup.FilePath, AppDataPaths.DatabasePath, overwrite: true);
                // This stays false if either copy throws, so callers can tell whether the database
                // file was actually replaced.
                RestoreCompleted = true;
                StatusMessage = "تمت الاستعادة بنجاح! لازم تقفل البرنامج بالكامل وتفتحه من جديد الآن.";
            }
            catch (Exception ex) { StatusMessage = "فشلت الاستعادة: " + ex.Message; }
        }
    }
}
