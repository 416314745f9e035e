/*
 * Store-wide settings. The e-invoice sender reads only the first row and sends nothing unless
 * EInvoicingEnabled is set, the API base URL is not blank and the stored secret passes
 * SecretProtector.LooksEncrypted. StoreName, TaxNumber and IncomeSourceSequence identify the
 * seller in each e-invoice.
 */
namespace POS.Desktop.Models;

public class StoreSettings
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string StoreName { get; set; } = string.Empty;
    public bool ShowTaxOnReceipt { get; set; } = true;
    public string? ThermalPrinterName { get; set; }
    public bool OpenCashDrawerOnSale { get; set; }
    public bool AutoPrintThermalOnSale { get; set; }
    public string? KitchenPrinterName { get; set; }
    public string? TaxNumber { get; set; }
    public string? IncomeSourceSequence { get; set; }
    public bool EInvoicingEnabled { get; set; }
    public EInvoiceEnvironment EInvoiceEnvironment { get; set; }
    public string? EInvoiceClientId { get; set; }
    public string? EInvoiceClientSecretEncrypted { get; set; }
    public string? EInvoiceApiBaseUrl { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
