/*
 * A sellable item. TaxRate is optional, TaxCategory defaults to Standard, and new instances start
 * active and inventory-tracked. IsDeleted keeps a product out of the Excel export and out of
 * import matching. The Excel import writes Name, Barcode, prices, TaxRate, ExpiryDate and
 * CategoryId.
 */
namespace POS.Desktop.Models;

public class Product
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
    public string? Barcode { get; set; }
    public decimal SalePrice { get; set; }
    public decimal CostPrice { get; set; }
    public decimal? TaxRate { get; set; }
    public TaxCategory TaxCategory { get; set; } = TaxCategory.Standard;
    public bool TrackInventory { get; set; } = true;
    public decimal ReorderLevel { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public string? ImagePath { get; set; }
    public bool IsActive { get; set; } = true;
    public bool IsDeleted { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime? UpdatedAt { get; set; }

    public string? CategoryId { get; set; }
    public Category? Category { get; set; }
    public string? UnitId { get; set; }
    public Unit? Unit { get; set; }
    public Inventory? Inventory { get; set; }
}
