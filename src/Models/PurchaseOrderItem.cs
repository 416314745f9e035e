/*
 * One product line of a purchase order, with quantity and unit cost, linked by PurchaseOrderId.
 */
namespace POS.Desktop.Models;

public class PurchaseOrderItem
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string PurchaseOrderId { get; set; } = string.Empty;
    public string ProductId { get; set; } = string.Empty;
    public Product? Product { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitCost { get; set; }
}
