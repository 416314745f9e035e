/*
 * Plain display data for one backup file shown in a list.
 */
namespace POS.Desktop.ViewModels;

public class BackupFileRow
{
    public string FilePath { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public string SizeDisplay { get; set; } = string.Empty;
}
