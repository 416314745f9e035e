/*
 * A supplier purchase with its lines, total and paid amount. RemainingAmount is worked out on each
 * read: a total of 100.000 with 40.000 paid gives 60.000, and overpaying makes it negative.
 */
namespace POS.Desktop.Models;

public class PurchaseOrder
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string SupplierId { get; set; } = string.Empty;
    public Supplier? Supplier { get; set; }
    public string? InvoiceNumber { get; set; }
    public PurchaseOrderStatus Status { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public SupplierPaymentStatus PaymentStatus { get; set; }
    public string? UserId { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    public List<PurchaseOrderItem> Items { get; set; } = new();

    public decimal RemainingAmount => TotalAmount - PaidAmount;
}
