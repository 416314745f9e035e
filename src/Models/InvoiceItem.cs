/*
 * One invoice line. It carries copies of the product's name and tax category, which the e-invoice
 * sender uses instead of the live Product. The sender treats LineTotal as tax-inclusive and takes
 * the net as LineTotal minus TaxAmount.
 */
namespace POS.Desktop.Models;

public class InvoiceItem
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string InvoiceId { get; set; } = string.Empty;
    public Invoice Invoice { get; set; } = null!;
    public string ProductId { get; set; } = string.Empty;
    public Product? Product { get; set; }
    public string ProductNameSnapshot { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal LineTotal { get; set; }
    public TaxCategory TaxCategorySnapshot { get; set; }
}
