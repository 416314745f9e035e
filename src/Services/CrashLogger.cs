/*
 * Writes each exception report to a new timestamped text file in the logs folder, then trims that
 * folder to the 50 newest reports. LogError returns the file's path, or an empty string if writing
 * fails.
 */
using System;
using System.IO;

namespace POS.Desktop.Services
{
    public static class CrashLogger
    {
        public static string LogError(Exception ex, string context)
        {
            try
            {
                // The name is precise only to the second, so two errors within the same second
                // overwrite the same file.
                string errorFilename = $"error_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
                string logPath = Path.Combine(AppDataPaths.LogsFolder, errorFilename);
                
                // Only the first inner exception's message and stack trace are included. Deeper
                // inner exceptions are not written.
                string content = $"التاريخ والوقت: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\n" +
                                 $"السياق: {context}\n" +
                                 $"نوع الخطأ: {ex.GetType().Name}\n" +
                                 $"الرسالة: {ex.Message}\n\n" +
                                 $"تفاصيل كاملة (Stack Trace):\n{ex.StackTrace}\n\n" +
                                 $"{(ex.InnerException != null ? "خطأ داخلي: " + ex.InnerException.Message + "\n" + ex.InnerException.StackTrace : "")}";

                File.WriteAllText(logPath, content);
                CleanupOldLogs();
                return logPath;
            }
            catch
            {
                // An empty return tells the caller that no log file was written.
                return string.Empty;
            }
        }

        private static void CleanupOldLogs()
        {
            string[] logFiles = Directory.GetFiles(AppDataPaths.LogsFolder, "error_*.txt");
            if (logFiles.Length <= 50) return; // Keep up to 50 logs

            // The timestamp in the names makes alphabetical order the same as age order, oldest
            // first. With 53 files, the first 3 are deleted.
            Array.Sort(logFiles);
            int filesToDelete = logFiles.Length - 50;
            for (int i = 0; i < filesToDelete; i++)
            {
                try { File.Delete(logFiles[i]); } catch { }
            }
        }
    }
}
