/*
 * One invoice waiting for the e-invoicing API. The background sender takes every row that is not
 * Sent, counts its Attempts and keeps the last error.
 */
namespace POS.Desktop.Models;

public class EInvoiceSyncQueue
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string InvoiceId { get; set; } = string.Empty;
    public Invoice Invoice { get; set; } = null!;
    public EInvoiceQueueStatus Status { get; set; }
    public int Attempts { get; set; }
    public string? LastError { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime? SentAt { get; set; }
}
