/*
 * One payment toward an invoice by a payment method. Amount is nullable, and a new instance gets a
 * GUID Id and the local time.
 */
namespace POS.Desktop.Models;

public class Payment
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string InvoiceId { get; set; } = string.Empty;
    public Invoice Invoice { get; set; } = null!;
    public string PaymentMethodId { get; set; } = string.Empty;
    public PaymentMethod PaymentMethod { get; set; } = null!;
    public decimal? Amount { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
}
