/*
 * Stock on hand for one product; the Excel import sets it only for new products.
 */
namespace POS.Desktop.Models;

public class Inventory
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string ProductId { get; set; } = string.Empty;
    public Product Product { get; set; } = null!;
    public decimal QuantityOnHand { get; set; }
}
