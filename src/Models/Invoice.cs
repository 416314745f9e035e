/*
 * A sale with its lines and payments, linked to a user, an optional customer and an optional cash
 * session. The e-invoice sender reads the number, both UUID fields, CreatedAt as the issue date,
 * and the four amounts. It sends TotalAmount as both the tax-inclusive and the payable total.
 * EInvoiceStatus becomes Submitted once the API accepts the invoice.
 */
namespace POS.Desktop.Models;

public class Invoice
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string InvoiceNumber { get; set; } = string.Empty;
    public int? QueueNumber { get; set; }
    public string? CashSessionId { get; set; }
    public CashSession? CashSession { get; set; }
    public string? CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public string UserId { get; set; } = string.Empty;
    public User? User { get; set; }
    public decimal SubTotal { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public InvoiceStatus Status { get; set; }
    public EInvoiceStatus EInvoiceStatus { get; set; }
    public string? EInvoiceUuid { get; set; }
    public int? EInvoiceRefNumber { get; set; }
    public string? OriginalInvoiceId { get; set; }
    public string? VoidReason { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime? UpdatedAt { get; set; }

    public List<InvoiceItem> Items { get; set; } = new();
    public List<Payment> Payments { get; set; } = new();
}
