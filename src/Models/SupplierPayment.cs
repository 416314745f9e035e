/*
 * A payment to a supplier, kept by SupplierId with an amount, optional notes, an optional user and
 * the local time.
 */
namespace POS.Desktop.Models;

public class SupplierPayment
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string SupplierId { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string? Notes { get; set; }
    public string? UserId { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
}
