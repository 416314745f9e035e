/*
 * Backs a settings screen for store, printer, e-invoicing and backup options, keeping one database
 * context open for the view model's lifetime. The constructor migrates the database, loads or
 * creates the single settings row, and copies its values into bindable properties. The save
 * commands validate those properties and write them back onto the same tracked entity before
 * calling SaveChanges. The tax save encrypts a newly typed client secret and clears the input
 * field. The restore command copies a chosen backup file over the live database and only flags
 * that a restart is needed.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.Services;
using POS.Desktop.Services.Security;

namespace POS.Desktop.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    /// <summary>
    /// Tracks _settings, so edits to that entity are written by the next SaveChanges on this
    /// context without being attached again.
    /// </summary>
    private readonly AppDbContext _db;
    private readonly StoreSettings _settings;

    [ObservableProperty]
    private SettingsSection currentSection;

    [ObservableProperty]
    private string storeName = string.Empty;

    [ObservableProperty]
    private bool showTaxOnReceipt = true;

    [ObservableProperty]
    private string? thermalPrinterName;

    [ObservableProperty]
    private bool openCashDrawerOnSale;

    [ObservableProperty]
    private bool autoPrintThermalOnSale;

    [ObservableProperty]
    private string? kitchenPrinterName;

    [ObservableProperty]
    private string generalStatusMessage = string.Empty;

    [ObservableProperty]
    private string taxNumber = string.Empty;

    [ObservableProperty]
    private string incomeSourceSequence = string.Empty;

    [ObservableProperty]
    private bool eInvoicingEnabled;

    [ObservableProperty]
    private bool isProductionEnvironment;

    [ObservableProperty]
    private string eInvoiceClientId = string.Empty;

    [ObservableProperty]
    private string eInvoiceClientSecretInput = string.Empty;

    [ObservableProperty]
    private string eInvoiceApiBaseUrl = string.Empty;

    [ObservableProperty]
    private string taxStatusMessage = string.Empty;

    public ObservableCollection<BackupFileRow> Backups { get; } = [];

    [ObservableProperty]
    private BackupFileRow? selectedBackup;

    [ObservableProperty]
    private string backupStatusMessage = string.Empty;

    /// <summary>
    /// Computed from the stored encrypted value and not generated by the toolkit, so SaveTax must
    /// raise its change notification by hand.
    /// </summary>
    public bool HasSavedSecret => SecretProtector.LooksEncrypted(_settings.EInvoiceClientSecretEncrypted);

    public bool RestoreCompleted { get; private set; }

    public SettingsViewModel()
    {
        _db = new AppDbContext();
        // Runs before the settings query so that the tables exist on a fresh install.
        _db.Database.Migrate();

        // Only the first row is used; if the table is empty, a default row is inserted and saved
        // at once.
        _settings = _db.StoreSettings.FirstOrDefault() ?? CreateDefaultSettings();

        StoreName = _settings.StoreName;
        ShowTaxOnReceipt = _settings.ShowTaxOnReceipt;
        ThermalPrinterName = _settings.ThermalPrinterName;
        OpenCashDrawerOnSale = _settings.OpenCashDrawerOnSale;
        AutoPrintThermalOnSale = _settings.AutoPrintThermalOnSale;
        KitchenPrinterName = _settings.KitchenPrinterName;
        // Null database values become empty strings for binding, and SaveTax turns blank text back
        // into null. The secret itself is never loaded into the input field.
        TaxNumber = _settings.TaxNumber ?? string.Empty;
        IncomeSourceSequence = _settings.IncomeSourceSequence ?? string.Empty;
        EInvoicingEnabled = _settings.EInvoicingEnabled;
        IsProductionEnvironment = _settings.EInvoiceEnvironment == EInvoiceEnvironment.Production;
        EInvoiceClientId = _settings.EInvoiceClientId ?? string.Empty;
        EInvoiceApiBaseUrl = _settings.EInvoiceApiBaseUrl ?? string.Empty;

        LoadBackups();
    }

    private StoreSettings CreateDefaultSettings()
    {
        var settings = new StoreSettings
        {
            StoreName = "متجري",
            OpenCashDrawerOnSale = true,
            AutoPrintThermalOnSale = true,
        };
        _db.StoreSettings.Add(settings);
        // Saved immediately so the row exists even if the user never presses save.
        _db.SaveChanges();
        return settings;
    }

    [RelayCommand]
    private void ShowSection(string? sectionName)
    {
        // Null or unknown names leave the section unchanged. Numeric strings also parse, so "1"
        // selects the enum value 1.
        if (Enum.TryParse<SettingsSection>(sectionName, out var section))
            CurrentSection = section;
    }

    [RelayCommand]
    private void SaveGeneral()
    {
        if (string.IsNullOrWhiteSpace(StoreName))
        {
            GeneralStatusMessage = "اسم المتجر مطلوب";
            return;
        }

        _settings.StoreName = StoreName.Trim();
        _settings.ShowTaxOnReceipt = ShowTaxOnReceipt;
        // Blank or whitespace-only printer names are stored as null rather than as empty text.
        _settings.ThermalPrinterName = string.IsNullOrWhiteSpace(ThermalPrinterName) ? null : ThermalPrinterName.Trim();
        _settings.OpenCashDrawerOnSale = OpenCashDrawerOnSale;
        _settings.AutoPrintThermalOnSale = AutoPrintThermalOnSale;
        _settings.KitchenPrinterName = string.IsNullOrWhiteSpace(KitchenPrinterName) ? null : KitchenPrinterName.Trim();
        _settings.UpdatedAt = DateTime.Now;
        _db.SaveChanges();

        GeneralStatusMessage = "تم حفظ الإعدادات العامة بنجاح";
    }

    [RelayCommand]
    private void SaveTax()
    {
        // Required fields are checked only when e-invoicing is on. With it off, any blank fields
        // are still saved, as nulls.
        if (EInvoicingEnabled)
        {
            if (string.IsNullOrWhiteSpace(TaxNumber) || string.IsNullOrWhiteSpace(IncomeSourceSequence)
                || string.IsNullOrWhiteSpace(EInvoiceClientId) || string.IsNullOrWhiteSpace(EInvoiceApiBaseUrl))
            {
                TaxStatusMessage = "لتفعيل الفوترة الإلكترونية لازم تعبّي: الرقم الضريبي، تسلسل مصدر الدخل، Client ID، ورابط API";
                return;
            }

            // An empty secret input is accepted when an encrypted secret is already stored, so
            // re-saving keeps the old secret.
            if (string.IsNullOrWhiteSpace(EInvoiceClientSecretInput) && !HasSavedSecret)
            {
                TaxStatusMessage = "Client Secret مطلوب لأول مرة عند تفعيل الفوترة الإلكترونية";
                return;
            }
        }

        _settings.TaxNumber = string.IsNullOrWhiteSpace(TaxNumber) ? null : TaxNumber.Trim();
        _settings.IncomeSourceSequence = string.IsNullOrWhiteSpace(IncomeSourceSequence) ? null : IncomeSourceSequence.Trim();
        _settings.EInvoicingEnabled = EInvoicingEnabled;
        _settings.EInvoiceEnvironment = IsProductionEnvironment ? EInvoiceEnvironment.Production : EInvoiceEnvironment.Simulation;
        _settings.EInvoiceClientId = string.IsNullOrWhiteSpace(EInvoiceClientId) ? null : EInvoiceClientId.Trim();
        _settings.EInvoiceApiBaseUrl = string.IsNullOrWhiteSpace(EInvoiceApiBaseUrl) ? null : EInvoiceApiBaseUrl.Trim();

        if (!string.IsNullOrWhiteSpace(EInvoiceClientSecretInput))
        {
            _settings.EInvoiceClientSecretEncrypted = SecretProtector.Protect(EInvoiceClientSecretInput.Trim());
            // Cleared after encryption so the plain secret is not kept in the bound property.
            EInvoiceClientSecretInput = string.Empty;
        }

        _settings.UpdatedAt = DateTime.Now;
        _db.SaveChanges();

        OnPropertyChanged(nameof(HasSavedSecret));
        TaxStatusMessage = "تم حفظ بيانات الضريبة بنجاح";
    }

    private void LoadBackups()
    {
        Backups.Clear();

        // Only files matching this pattern are listed, so the before_restore safety copies never
        // appear. Sorting is descending on the full path string, not on the creation time that is
        // shown.
        var files = Directory.GetFiles(AppDataPaths.BackupsFolder, "pos_database_*.db")
            .OrderByDescending(f => f);

        foreach (var file in files)
        {
            Backups.Add(new BackupFileRow
            {
                FilePath = file,
                FileName = Path.GetFileName(file),
                CreatedAt = File.GetCreationTime(file),
                SizeDisplay = $"{new FileInfo(file).Length / 1024.0:0.#} كيلوبايت",
            });
        }

        if (!Backups.Any())
            BackupStatusMessage = "ما فيه أي نسخة احتياطية محفوظة بعد.";
    }

    [RelayCommand]
    private void RestoreBackup()
    {
        if (SelectedBackup is null)
        {
            BackupStatusMessage = "اختر نسخة احتياطية من القائمة أولًا";
            return;
        }

        try
        {
            string safetyCopy = Path.Combine(
                AppDataPaths.BackupsFolder,
                $"before_restore_{DateTime.Now:yyyyMMdd_HHmmss}.db");

            // Empties the SQLite connection pools so that idle pooled connections release the
            // database file before it is copied.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            // A safety copy is made only if a live database exists. Two restores in the same
            // second share one name, and the second copy overwrites the first.
            if (File.Exists(AppDataPaths.DatabasePath))
                File.Copy(AppDataPaths.DatabasePath, safetyCopy, overwrite: true);

            // Overwrites the live SQLite file in place; nothing reloads it, so the running app keeps
            // stale state until a full restart, which RestoreCompleted and the status message signal.
            File.Copy(SelectedBackup.FilePath, AppDataPaths.DatabasePath, overwrite: true);

            // Set only after both copies succeed. Any exception skips it and leaves the flag
            // false, although a safety copy that was already made stays on disk.
            RestoreCompleted = true;
            BackupStatusMessage = "تمت الاستعادة بنجاح! لازم تقفل البرنامج بالكامل وتفتحه من جديد الآن.";
        }
        catch (Exception ex)
        {
            BackupStatusMessage = "فشلت الاستعادة: " + ex.Message;
        }
    }
}
