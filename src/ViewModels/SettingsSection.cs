namespace POS.Desktop.ViewModels;

/// <summary>
/// أقسام شاشة الإعدادات.
/// </summary>
public enum SettingsSection
{
    General,
    Tax,
    Backup,
}
