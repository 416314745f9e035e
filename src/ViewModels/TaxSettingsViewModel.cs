/*
 * Loads the one store settings row into bindable properties and lets Save validate and write them
 * back to the database. The constructor runs migrations, then reads the first StoreSettings row or
 * creates a default one, so Save always updates a row already tracked by the same context. The
 * client secret is never shown: the input box starts empty, a typed value is encrypted on save and
 * then cleared, and HasSavedSecret tells the view whether an encrypted value is already stored.
 * The required-field checks apply only when e-invoicing is switched on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.Services.Security;

namespace POS.Desktop.ViewModels;

/// <summary>
/// Tax & e-invoicing settings. Stores merchant tax number, income source sequence
/// and the e-invoice API credentials (client secret kept encrypted).
/// </summary>
public partial class TaxSettingsViewModel : ObservableObject
{
    private readonly AppDbContext _db;
    private readonly StoreSettings _settings;

    [ObservableProperty] private string taxNumber = string.Empty;
    [ObservableProperty] private string incomeSourceSequence = string.Empty;

    [ObservableProperty] private bool eInvoicingEnabled;
    [ObservableProperty] private bool isProductionEnvironment;
    [ObservableProperty] private string eInvoiceClientId = string.Empty;
    /// <summary>
    /// Write-only box for a new secret: it is never filled from storage, and leaving it empty keeps
    /// whatever secret is already saved.
    /// </summary>
    [ObservableProperty] private string eInvoiceClientSecretInput = string.Empty;
    [ObservableProperty] private string eInvoiceApiBaseUrl = string.Empty;

    [ObservableProperty] private string statusMessage = string.Empty;

    /// <summary>
    /// Computed from the stored encrypted value, not from the input box, so the toolkit does not
    /// announce its changes and Save raises the notification itself.
    /// </summary>
    public bool HasSavedSecret => SecretProtector.LooksEncrypted(_settings.EInvoiceClientSecretEncrypted);

    public TaxSettingsViewModel()
    {
        _db = new AppDbContext();
        // Migrations run before the first query, so the StoreSettings table exists when it is
        // read.
        _db.Database.Migrate();

        // When the table is empty a default row is created and saved at once, so there is always a
        // row to update.
        _settings = _db.StoreSettings.FirstOrDefault() ?? CreateDefaultSettings();

        TaxNumber = _settings.TaxNumber ?? string.Empty;
        IncomeSourceSequence = _settings.IncomeSourceSequence ?? string.Empty;
        EInvoicingEnabled = _settings.EInvoicingEnabled;
        // Only Production maps to true; any other stored environment shows as false, and Save
        // writes false back as Simulation.
        IsProductionEnvironment = _settings.EInvoiceEnvironment == EInvoiceEnvironment.Production;
        EInvoiceClientId = _settings.EInvoiceClientId ?? string.Empty;
        EInvoiceApiBaseUrl = _settings.EInvoiceApiBaseUrl ?? string.Empty;
    }

    private StoreSettings CreateDefaultSettings()
    {
        var s = new StoreSettings { StoreName = "متجري" };
        _db.StoreSettings.Add(s);
        _db.SaveChanges();
        return s;
    }

    [RelayCommand]
    private void Save()
    {
        // When e-invoicing is off, the fields may be saved blank.
        if (EInvoicingEnabled)
        {
            if (string.IsNullOrWhiteSpace(TaxNumber) ||
                string.IsNullOrWhiteSpace(IncomeSourceSequence) ||
                string.IsNullOrWhiteSpace(EInvoiceClientId) ||
                string.IsNullOrWhiteSpace(EInvoiceApiBaseUrl))
            {
                StatusMessage = "لتفعيل الفوترة الإلكترونية لازم تعبّي: الرقم الضريبي، تسلسل مصدر الدخل، Client ID، ورابط API";
                return;
            }
            // A secret is required only if none is typed and none is stored, so re-saving with the
            // box empty keeps the saved secret.
            if (string.IsNullOrWhiteSpace(EInvoiceClientSecretInput) && !HasSavedSecret)
            {
                StatusMessage = "Client Secret مطلوب لأول مرة عند تفعيل الفوترة الإلكترونية";
                return;
            }
        }

        // Blank or whitespace-only values are stored as null and others are trimmed, for example "
        // 123 " becomes "123".
        _settings.TaxNumber = string.IsNullOrWhiteSpace(TaxNumber) ? null : TaxNumber.Trim();
        _settings.IncomeSourceSequence = string.IsNullOrWhiteSpace(IncomeSourceSequence) ? null : IncomeSourceSequence.Trim();

        _settings.EInvoicingEnabled = EInvoicingEnabled;
        _settings.EInvoiceEnvironment = IsProductionEnvironment ? EInvoiceEnvironment.Production : EInvoiceEnvironment.Simulation;
        _settings.EInvoiceClientId = string.IsNullOrWhiteSpace(EInvoiceClientId) ? null : EInvoiceClientId.Trim();
        _settings.EInvoiceApiBaseUrl = string.IsNullOrWhiteSpace(EInvoiceApiBaseUrl) ? null : EInvoiceApiBaseUrl.Trim();
        // An empty box leaves the stored encrypted secret untouched.
        if (!string.IsNullOrWhiteSpace(EInvoiceClientSecretInput))
        {
            _settings.EInvoiceClientSecretEncrypted = SecretProtector.Protect(EInvoiceClientSecretInput.Trim());
            EInvoiceClientSecretInput = string.Empty;  // clear after save; only stored encrypted
        }

        _settings.UpdatedAt = DateTime.Now;
        _db.SaveChanges();

        OnPropertyChanged(nameof(HasSavedSecret));
        StatusMessage = "تم حفظ بيانات الضريبة بنجاح";
    }
}
